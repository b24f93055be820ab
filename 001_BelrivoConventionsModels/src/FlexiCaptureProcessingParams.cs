/*
 * Holds three workflow settings for a capture processing job and raises PropertyChanged after each
 * setter stores its value, so bound listeners can refresh. CreateDefaultParams builds a preset
 * instance through those same setters.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Belrivo.Cloud.Clients.FlexiCapture.DataSet;


namespace Belrivo.Conventions.Models
{
    public class FlexiCaptureProcessingParams : INotifyPropertyChanged
    {
        private WorkflowTypes _workflowType;
        private WTExportVariants _wtExportVariants;
        private CreateDocumentOptions _wtAssemblingRules;


        public WorkflowTypes WorkflowType
        {
            get => _workflowType;
            set
            {
                _workflowType = value;

                // Raised on every assignment, even when the value is unchanged; nameof passes the
                // name explicitly rather than relying on CallerMemberName.
                OnPropertyChanged(nameof(WorkflowType));
            }
        }


        public WTExportVariants WtExportVariants 
        { 
            get => _wtExportVariants; 
            
            set
            {
                _wtExportVariants = value;

                OnPropertyChanged(nameof(WtExportVariants));
            }
        }

        public CreateDocumentOptions WtAssemblingRules 
        {
            get => _wtAssemblingRules; 
            
            set
            {
                _wtAssemblingRules = value;

                OnPropertyChanged(nameof(WtAssemblingRules));
            } 
        }


        public event PropertyChangedEventHandler PropertyChanged;


        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public static FlexiCaptureProcessingParams CreateDefaultParams()
        {
            // The new instance has no subscribers yet, so the setter calls below raise no events.
            var defaultParams = new FlexiCaptureProcessingParams();
            defaultParams.WorkflowType = WorkflowTypes.Unattanded;
            defaultParams.WtAssemblingRules = CreateDocumentOptions.ForEachFile;
            // Six export variants are combined with bitwise OR into one value, selecting all of
            // them at once.
            defaultParams.WtExportVariants = WTExportVariants.ExportToXML | WTExportVariants.ExportToXLS
                | WTExportVariants.ExportToCSV | WTExportVariants.ExportToTXT | WTExportVariants.ExportToTIFF
                | WTExportVariants.ExportToPDF;
            
            return defaultParams;
        }
    }
}
