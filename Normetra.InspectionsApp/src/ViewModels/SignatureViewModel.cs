namespace Normetra.InspectionsApp.ViewModels
{
    /// <summary>
    /// A drawn signature as picture bytes; it is valid once it has content.
    /// </summary>
    public class SignatureViewModel : ViewModelBase
    {
        private byte[] _content;
        private bool _isValid = true;

        public byte[] Content { get => _content; private set => Set(ref _content, value); }

        /// <summary>
        /// Stays true until Validate finds no signature, so an untouched form shows no error.
        /// </summary>
        public bool IsValid { get => _isValid; private set => Set(ref _isValid, value); }

        public void SetContent(byte[] content)
        {
            Content = content;
            if (content != null)
                IsValid = true;
        }

        public void Validate()
        {
            IsValid = Content != null && Content.Length > 0;
        }
    }
}
