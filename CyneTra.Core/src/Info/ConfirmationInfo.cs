/*
 * Carries the text for a yes/no/cancel prompt and, in ConfirmResult, the choice made; it holds no
 * logic.
 */
namespace CyneTra.Core.Info
{
    public class ConfirmationInfo
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string YesText { get; set; }
        public string NoText { get; set; }
        public string CancelText { get; set; }
        public ConfirmResult ConfirmResult { get; set; }
    }
}
