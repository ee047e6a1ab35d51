
/*
 * Wraps any element with left text, right text and a selection string for display as a list item.
 * All four properties stay settable after construction.
 */
namespace GarmeLix.ViewModels
{
    public class ListElementDisplayer<T>
    {
        public T Element { get; set; }
        public string LeftText { get; set; }
        public string RightText { get; set; }
        public string Selected { get; set; }
        public ListElementDisplayer(T element, string leftText, string rightText, string selected)
        {
            Element = element;
            LeftText = leftText;
            RightText = rightText;
            Selected = selected;
        }
    }
}
