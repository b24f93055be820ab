/*
 * Enumerations for workflow type, document creation and export format. WTExportVariants is a set
 * of bit flags, so formats combine, e.g. ExportToXML | ExportToPDF = 33.
 */
using System;

namespace Belrivo.Cloud.Clients.FlexiCapture.DataSet
{
    public enum WorkflowTypes
    {
        Unattanded
    }

    public enum CreateDocumentOptions
    {
        ForEachFile
    }

    [Flags]
    public enum WTExportVariants
    {
        Undefined = 0,
        ExportToXML = 1,
        ExportToXLS = 2,
        ExportToCSV = 4,
        ExportToTXT = 8,
        ExportToTIFF = 16,
        ExportToPDF = 32
    }
}
