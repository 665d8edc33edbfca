/*
 * Fills a report template with grouped report items, either from bytes in memory or from a file. A
 * subclass supplies the byte-level work. The file method reads the template, passes its bytes to
 * that method, and writes the result to the output path. Errors are not thrown; they come back as
 * one string through an out parameter.
 */
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace Calrerel.Stratus.Works.Revit.Reporting.Processors
{
    public abstract class BaseTemplateProcessor
    {
        /// <summary>
        /// Implementations return the filled template bytes and report problems as text through
        /// validationErrors.
        /// </summary>
        public abstract byte[] ProcessReportTemplateBytes(byte[] reportTemplate, Dictionary<string, List<ReportItem>> reportItemSet, out string validationErrors) ;

        public virtual void ProcessReportTemplateFile(string templateFilePath, string outputFilePath, Dictionary<string, List<ReportItem>> reportItemSet, out string errorMessages)
        {
            string errors = string.Empty;
            try
            {
                //read the template file
                byte[] templateBytes = ReadAllBytes(templateFilePath);

                //process the template
                byte[] resultBytes = ProcessReportTemplateBytes(templateBytes, reportItemSet, out string processErrors);
                // Validation text is appended and the output is still written afterwards, so a
                // non-empty message does not mean that no file was produced.
                errors += processErrors;

                //writing stream results
                FileInfo outputFile = new FileInfo(outputFilePath);
                //ensure directory
                if (!outputFile.Directory.Exists)
                {
                    // The output folder is created when it does not exist yet, so WriteAllBytes
                    // has somewhere to put the file.
                    outputFile.Directory.Create();
                }
                //write report
                File.WriteAllBytes(outputFilePath, resultBytes);
              
            }
            catch (Exception exc)
            {
                // This catches a missing template, I/O failures and anything the subclass throws.
                // The text is joined with no separator to any processing errors already collected.
                errors += exc.Message;
            }

            errorMessages = errors;
        }


        private byte[] ReadAllBytes(string templateFilePath)
        {
         
            if (!File.Exists(templateFilePath))
            {
                throw new FileNotFoundException(templateFilePath);
            }
            // FileShare.ReadWrite lets the template be opened even while another process holds it
            // open for writing.
            using(FileStream fileStream = new FileStream(templateFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Byte[] bytes = new Byte[fileStream.Length];
                fileStream.Read(bytes, 0, (int)fileStream.Length);
                fileStream.Close();
                return bytes;
            }
        }
    }
}
