using System;

namespace SyobonAction4
{
    /// <summary>
    /// One level offered by the download server's index.xml.
    /// </summary>
    public class Download
    {
        public String Name { get; set; }
        public String Author { get; set; }
        public String Version { get; set; }
        public String Date { get; set; }
        public String Score { get; set; }
        public String Description { get; set; }
        public String DownloadURL { get; set; }
    }
}
