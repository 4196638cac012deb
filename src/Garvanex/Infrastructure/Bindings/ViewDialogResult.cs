namespace Garvanex.Infrastructure.Bindings
{
    /// <summary>
    /// Straight-forward replacement of boolean result that has a built-in Reset mechanism.
    /// </summary>
    public class ViewDialogResult
    {
        public ViewDialogResult(bool result = false) {IsSuccess = result;}

        public bool IsSuccess { get; set; }

        /// <summary>
        /// Resets the value to false.
        /// </summary>
        public void Reset()
        {
            IsSuccess = false;
            OnReset();
        }

        /// <summary>
        /// Called when IsSuccess is reset to false.
        /// </summary>
        protected virtual void OnReset() {}

        /// <summary>
        /// Added for ease of usage and quick replacement of boolean value.
        /// </summary>
        /// <param name="viewDialogResult">View dialog result.</param>
        public static implicit operator bool(ViewDialogResult viewDialogResult)
            => viewDialogResult != null && viewDialogResult.IsSuccess;
    }
}
