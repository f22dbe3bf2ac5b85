/*
 * Fetches a level index and single level files over HTTP, and reports each outcome through the
 * static Message and MessageDuration fields for other code to read. GetLevels downloads the index
 * and deserializes it into a DownloadContainer whose Levels list holds the entries. DownloadLevel
 * takes one such entry, downloads its file under the levels address and writes it into the Levels
 * folder under common application data. Exceptions are caught and become a "Download failed!"
 * message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Net;

namespace SyobonAction4
{
    public static class DownloadManager
    {
        /// <summary>
        /// Message is null until the first download reports. Every outcome below sets it together
        /// with a duration of 5.
        /// </summary>
        public static String Message = null;
        public static float MessageDuration = 5.0f;

        public static DownloadContainer GetLevels()
        {
            String resultXML = null;
            DownloadContainer result = null;
            try
            {
                Uri uri = new Uri("http://downloads.example/levels/index.xml");

                if (uri == null)
                {
                    throw new ArgumentNullException("uri");
                }

                using (WebClient client = new WebClient())
                {
                    byte[] data = client.DownloadData(uri);
                    resultXML = System.Text.Encoding.UTF8.GetString(data);
                }
            }
            catch (Exception)
            {
                Message = "Download failed!";
                MessageDuration = 5;
            }

            // The shared serializer is set to the container type before the text is passed to
            // DeserializeObject. This step also runs after the catch, so a failed download hands
            // it a null text.
            SerializeHandler.serializer = new XmlSerializer(typeof(DownloadContainer));
            result = SerializeHandler.DeserializeObject(result, resultXML);

            return result;
        }

        public static void DownloadLevel(Download toLoad)
        {
            try
            {
                Uri _base = new Uri("http://downloads.example/levels/");
                // A null entry or an empty DownloadURL throws here; the catch below turns it into
                // the failure message.
                if (_base == null || toLoad == null || string.IsNullOrEmpty(toLoad.DownloadURL))
                {
                    throw new ArgumentNullException("uri");
                }

                String resultXML = null;
                using (WebClient client = new WebClient())
                {
                    // The entry's DownloadURL is appended as text to the levels address to form
                    // the file's address.
                    byte[] data = client.DownloadData(_base + toLoad.DownloadURL);
                    resultXML = System.Text.Encoding.UTF8.GetString(data);
                }

                if (!string.IsNullOrEmpty(resultXML))
                {
                    //save it
                    string levelsFolder = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syobon Action 4\\Levels"));
                    // The file name comes from the entry's Name; for example, Name "World1" gives
                    // World1.syobonlevel.xml inside the Levels folder.
                    string levelPath = Path.GetFullPath(Path.Combine(levelsFolder, String.Format("{0}.syobonlevel.xml", toLoad.Name)));
                    // Both paths are made full first. A Name with ".." or a rooted path that
                    // resolves outside the Levels folder fails this prefix test, so nothing is
                    // written and the failure message is set.
                    if (!levelPath.StartsWith(levelsFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ArgumentException("name");
                    }

                    StreamWriter sw = new StreamWriter(levelPath);
                    sw.Write(resultXML);
                    sw.Close();

                    Message = "Download completed!";
                    MessageDuration = 5;
                }
                else
                {
                    Message = "Download failed!";
                    MessageDuration = 5;
                }
            }
            catch (Exception)
            {
                Message = "Download failed!";
                MessageDuration = 5;
            }
        }

        /// <summary>
        /// Serializes an empty DownloadContainer to a fixed file, giving the index layout that
        /// GetLevels reads.
        /// </summary>
        public static void CreateTestData()
        {
            SerializeHandler.serializer = new XmlSerializer(typeof(DownloadContainer));
            SerializeHandler.SerializeObject((new DownloadContainer()), "G:\\index.xml");
        }
    }

    /// <summary>
    /// Root of the index XML. The constructor starts Levels as an empty list, so it is not null
    /// after construction.
    /// </summary>
    public class DownloadContainer
    {
        public List<Download> Levels { get; set; }

        public DownloadContainer()
        {
            Levels = new List<Download>();
        }
    }

    
}
