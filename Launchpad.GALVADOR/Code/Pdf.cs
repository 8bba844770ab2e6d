/*
 * Loads a PDF from a folder into a Syncfusion viewer with its toolbar hidden. It returns the
 * viewer, or null with a message for the caller to show.
 */
using System.IO;

namespace Launchpad.GALVADOR.Code
{
    public static class Pdf
    {
        /// <summary>
        /// Loads a pdf file into the Syncfusion Pdf view object and returns the view
        /// </summary>
        public static Syncfusion.SfPdfViewer.XForms.SfPdfViewer LoadFileToPdfViewControl(string folder, string filename, ref string message)
        {
            // The message is cleared first, so an empty message means a viewer was returned.
            message = "";
            if (FileIO.FileExists(folder, filename))
            {
                try
                {
                    // The stream is passed to the viewer and not disposed here.
                    var stream = FileIO.ReadFileToStream(folder, filename);
                    var pdfDoc = new Syncfusion.SfPdfViewer.XForms.SfPdfViewer();

                    pdfDoc.LoadDocument(stream);
                    pdfDoc.IsToolbarVisible = false;
                    return pdfDoc;
                }
                catch (System.Exception)
                {
                    // Any load failure is reported as a possibly incomplete download, whatever the
                    // cause.
                    message = "The file may still be downloading." + System.Environment.NewLine + "Try reload the page in a short while";
                }
            }
            else
            {
                message = "File not found";
            }

            // Null is returned both when the file is missing and when loading fails. The message
            // tells them apart.
            return null;
        }
    }
}
