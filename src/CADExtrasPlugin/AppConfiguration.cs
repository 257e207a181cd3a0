/*
 * Saves a configuration object as XML and loads it back. WriteConfigFile serializes the instance's
 * runtime type, creating the target directory first. On failure it passes the exception to the
 * application's handler and returns false. ReadConfigFile<T> deserializes a file into T and
 * returns default(T) when the file is absent or cannot be read. Subclasses inherit FormMetricList,
 * so their own public properties are written alongside the saved form states.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using CamBam.Util;
using CamBam.CAD;
using CamBam;
using CamBam.UI;

namespace CADExtras
{
    public class AppConfiguration
    {
        [XmlArray("formstates")]
        [XmlArrayItem("state", typeof(FormMetrics))]
        public FormMetricsCollection FormMetricList = new FormMetricsCollection();

        #region Read / Write config file
        public bool WriteConfigFile(string filename)
        {
            try
            {
                FileInfo fi = new FileInfo(filename);
                // The directory must exist before the StreamWriter opens, or opening a file under
                // a new per-user folder would throw.
                if (!fi.Directory.Exists)
                    fi.Directory.Create();
                // GetType() rather than the base type means a subclass's extra public properties
                // are serialized too; the reader must ask for that same type as T.
                XmlSerializer szer = new XmlSerializer(GetType());
                // The false argument overwrites instead of appending, so each save replaces the
                // whole file.
                using (TextWriter tw = new StreamWriter(filename, false))
                {
                    szer.Serialize(tw, this);
                    tw.Close();
                }
            }
            catch (Exception ex)
            {
                ThisApplication.HandleException(ex);
                return false;
            }
            return true;
        }
        public static T ReadConfigFile<T>(string filename)
        {
            try
            {
                // A missing file is not treated as an error: the caller gets default(T), which is
                // null for class types, and no message is shown.
                if (!File.Exists(filename))
                    return default(T);
                XmlSerializer szer = new XmlSerializer(typeof(T));
                using (TextReader tr = new StreamReader(filename))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // DTD processing is ignored and the resolver is null, so parsing never fetches
                    // external DTDs or entities.
                    settings.DtdProcessing = DtdProcessing.Ignore;
                    settings.XmlResolver = null;
                    using (XmlReader xr = XmlReader.Create(tr, settings))
                    {
                        T obj = (T)szer.Deserialize(xr);
                        tr.Close();
                        return obj;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read or parse failure is reported to the user with the file name and
                // exception message, then control falls through to return default(T).
                ThisApplication.MsgBox(String.Format(StringCodec.DecodeBase64("RQByAHIAbwByACAAcgBlAGEAZABpAG4AZwAgAGMAbwBuAGYAaQBnACAAZgBpAGwAZQAgADoAIAB7ADAAfQANAAoAewAxAH0A"), filename, ex.Message));
            }

            return default(T);
        }
        #endregion

        
    }
}
