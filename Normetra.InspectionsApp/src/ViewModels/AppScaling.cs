namespace Normetra.InspectionsApp.ViewModels
{
    using Normetra.InspectionsApp.Properties;

    /// <summary>
    /// The zoom of every window's layout, kept in the AppScaling setting.
    /// </summary>
    public class AppScaling : ViewModelBase
    {
        public static AppScaling Instance { get; } = new AppScaling();

        public double Scale
        {
            get => Settings.Default.AppScaling;
            set
            {
                Settings.Default.AppScaling = value;
                Settings.Default.Save();
                OnPropertyChanged(nameof(Scale));
            }
        }
    }
}
