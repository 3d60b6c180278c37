/*
 * Shows a dialog of size and content figures for one report package about to be uploaded, and lets
 * the user save the serialized upload text to a file. The constructor stores the package and its
 * JSON, binds the layout to the window itself and fills InfoList once. All figures come from those
 * two values, found by scanning the JSON string for known property markers rather than parsing it.
 * The two button handlers either close the dialog or write that same JSON out unchanged.
 */
namespace Normetra.InspectionsApp
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Normetra.InspectionsApp.Data;
    using Normetra.InspectionsApp.ViewModels;
    using Microsoft.Win32;

    public partial class InspectionInfoWindow : Window
    {
        public static readonly DependencyProperty InfoListProperty = DependencyProperty.Register("InfoList", typeof(List<KeyValuePair<string, string>>), typeof(InspectionInfoWindow), new PropertyMetadata(null));

        private ReportPackage _reportPackage;
        private string _json;

        public InspectionInfoWindow(ReportPackage reportPackage, string json)
        {
            _reportPackage = reportPackage;
            _json = json;
            this.InitializeComponent();
            this.LayoutRoot.DataContext = this;
            // Applies the app-wide Window style from resources explicitly, since an implicit style
            // keyed on Window does not reach a derived window type.
            this.Style = (Style)this.FindResource(typeof(Window));

            this.InfoList = this.GetInspectionMetrics();
        }

        /// <summary>
        /// Gets the app scaling parameters for xaml load-time
        /// </summary>
        public AppScaling AppScaling
        {
            get
            {
                return AppScaling.Instance;
            }
        }

        public List<KeyValuePair<string, string>> InfoList
        {
            get { return (List<KeyValuePair<string, string>>)GetValue(InfoListProperty); }
            set { SetValue(InfoListProperty, value); }
        }

        private List<KeyValuePair<string, string>> GetInspectionMetrics()
        {
            var metrics = new List<KeyValuePair<string, string>>();

            System.Action<string, string> addMetric = (key, value) =>
            {
                metrics.Add(new KeyValuePair<string, string>(key, value));
            };

            // A failure to resolve the data folder only drops this row; the remaining figures are
            // still collected.
            try
            {
                var cacheDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Normetra");
                addMetric("Data store location", cacheDirectory);
            }
            catch { }

            addMetric("Customer", _reportPackage.Customer);
            addMetric("Order Number", _reportPackage.Report.OrderNumber);
            addMetric("Report file name", _reportPackage.Report.ReportPdf?.FileName);
            addMetric("Number of Attachments", _reportPackage.Attachments.Count().ToString());
            // An empty pair serves as a blank separator row in the list.
            addMetric(string.Empty, string.Empty);

            // Sizes count JSON characters, not encoded bytes, divided by 1,048,576; for example
            // 3,145,728 characters show as 3.000 MB.
            addMetric("Total upload size", (_json.Length / 1048576M).ToString("n3") + " MB");

            var reportStartIndex = _json.IndexOf("\"Report\": {");
            if (reportStartIndex != -1)
            {
                // The report size runs from the marker to the first closing brace after it, so it
                // covers only the text up to that brace.
                var reportEndIndex = _json.IndexOf("}", reportStartIndex);
                addMetric("      •  Report size", ((reportEndIndex - reportStartIndex) / 1048576M).ToString("n3") + " MB");
            }
            else
            {
                addMetric("      •  Report size", "No report created yet");
            }

            var attachmentStartIndex = _json.IndexOf("\"Attachments\": [");
            var attachmentLengths = new List<decimal>();
            while (attachmentStartIndex != -1)
            {
                // Each attachments array is taken to end at the first closing bracket after its
                // marker, and Content values are searched only inside that span.
                var endIndex = _json.IndexOf("]", attachmentStartIndex);

                var fileContentIndex = _json.IndexOf("\"Content\": \"", attachmentStartIndex, endIndex - attachmentStartIndex);
                while (fileContentIndex != -1)
                {
                    var startIndex = fileContentIndex + "\"Content\": \"".Length;
                    var endContentIndex = _json.IndexOf("\"", startIndex, endIndex - startIndex);
                    // The length is measured from the start of the Content marker to the closing
                    // quote, so it includes the marker text itself.
                    attachmentLengths.Add((endContentIndex - fileContentIndex) / 1048576M);

                    fileContentIndex = _json.IndexOf("\"Content\": \"", endContentIndex, endIndex - endContentIndex);
                }

                // Searching again from the end of the array picks up any further attachments
                // arrays in the JSON.
                attachmentStartIndex = _json.IndexOf("\"Attachments\": [", endIndex);
            }

            addMetric("      •  Attachments", attachmentLengths.Sum().ToString("n3") + " MB");
            // Max and Average throw on an empty sequence, so with no Content found only the zero
            // total is listed.
            if (attachmentLengths.Any())
            {
                addMetric("            •  Largest ", attachmentLengths.Max().ToString("n3") + " MB");
                addMetric("            •  Average ", attachmentLengths.Average().ToString("n3") + " MB");
            }

            return metrics;
        }

        private void Close_Clicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void SaveDebug_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                var saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Text file (*.txt)|*.txt";
                saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                saveFileDialog.FileName = $"Normetra_Debug_{_reportPackage.Id}.txt";
                saveFileDialog.Title = "Save Debugging Information";

                var result = saveFileDialog.ShowDialog();
                if (result == true)
                {
                    System.IO.File.WriteAllText(saveFileDialog.FileName, _json);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Could not save the debugging information.\r\n\r\n" + ex.Message, App.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
