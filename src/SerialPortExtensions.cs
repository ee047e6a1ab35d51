/*
 * Wraps a SerialPort with async reads of an exact byte count and async writes that flush after
 * each buffer. It also offers an open-state check, Close, and a ReadExisting call that drops
 * whatever input is buffered.
 */
using System;
using System.IO.Ports;
using System.Threading.Tasks;

namespace GarmeLix
{
    public class SerialPortExtensions
    {
        SerialPort serialPort;

        public bool IsOpen()
        {
            // A null port counts as closed rather than throwing.
            if (serialPort is null)
                return false;

            return serialPort.IsOpen;
        }

        public SerialPortExtensions(SerialPort serialPort)
        {
            this.serialPort = serialPort;
        }


        public async Task<byte[]> ReadAsync(int toRead)
        {
            int offset = 0;
            var retBuf = new byte[toRead];

            // BaseStream.ReadAsync may return fewer bytes than asked, so the loop keeps reading
            // into the next offset until toRead reaches zero. Each chunk gets its own
            // ReadTimeout-millisecond limit, so a slow but steady sender is not cut off.
            while (toRead > 0)
            {
                //Abort reading if incomplete message is outdated
                int read = await serialPort.BaseStream.ReadAsync(retBuf, offset, toRead).ExecWithTimeout(serialPort.ReadTimeout);
                offset += read;
                toRead -= read;
            }

            return retBuf;


        }

        public async Task WriteLineAsync(byte[] buffer)
        {

            // The buffer is written exactly as given, then flushed.
            await serialPort.BaseStream.WriteAsync(buffer, 0, buffer.Length);
            await serialPort.BaseStream.FlushAsync();

        }

        public async Task SendCommandAsync(byte command)
        {
            await WriteLineAsync(new byte[] { command });
        }

        public async Task SendCommandAsync(byte[] command)
        {
            await WriteLineAsync(command);
        }

        internal void Close()
        {
            serialPort.Close();
        }

        internal void ReadExisting()
        {
            serialPort.ReadExisting();
        }
    }
}
