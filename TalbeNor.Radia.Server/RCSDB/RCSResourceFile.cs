/*
 * Reads the 60-byte header of a resource file: the first 16 bytes are a yyyyMMddHH:mm:ss
 * timestamp, the next 8 a class name and the next 32 an instance name. saveInProxyBaseDir copies
 * the rest of the file into a directory tree under a base directory. The constructor loads the
 * header, so the properties and the copy can rely on it.
 */
using TalbeNor.Radia.Server.RadDbUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace TalbeNor.Radia.Server.RCSDB
{
    public class RCSResourceFile
    {
        private string fileName,
                       fileDate,
                       className,
                       instanceName;

        public RCSResourceFile(string filePath)
        {
            this.fileName = filePath;
            if (!fileExists())
            { throw new FileNotFoundException(filePath); }
            else
            { loadResourceHeader(); }
        }

        public string Filename
        {
            get { return fileName; }
        }
        /// <summary>
        /// accessing raw string value read from rcshdr in correct formatting.
        /// </summary>
        public string FiledateString
        {
            get
            { return fileDate; }
        }
        /// <summary>
        /// Throws FormatException when the 16 header characters are not exactly in this form.
        /// </summary>
        public DateTime Filedate
        {
            get
            { return DateTime.ParseExact(fileDate,"yyyyMMddHH:mm:ss", null); }
        }

        public string Classname
        {
            get
            { return className.TrimEnd(); }
        }

        public string Instancename
        {
            get
            { return instanceName.TrimEnd(); }
        }

        private bool fileExists()
        {
            return File.Exists(fileName);
        }

        private void loadResourceHeader()
        {
            byte[] headerBytes = new byte[60];

            using (FileStream RCSFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                int i = RCSFileStream.Read(headerBytes, 0, 60);
                // A file shorter than 60 bytes cannot hold the header and raises
                // ArgumentException.
                if (i < 60) { throw new ArgumentException(string.Format("File {0} does not have a header of 60 ({1}", fileName, i)); }
            }
            fileDate = Encoding.ASCII.GetString(headerBytes, 0, 16);
            className = Encoding.ASCII.GetString(headerBytes, 16, 8);
            instanceName = Encoding.ASCII.GetString(headerBytes, 24, 32);
        }

        private string getProxyFilePath()
        {
            // Left-pads the file name with '0' to 15 characters and cuts it 4/8/3 into directory,
            // base name and extension, so "ABC" becomes "0000\00000000.ABC". A name longer than 15
            // characters uses only its first 15.
            string paddedName = Path.GetFileName(fileName).PadLeft(15,'0');
            string directory = paddedName.Substring(0, 4);
            string baseName = paddedName.Substring(4, 8);
            string extension = paddedName.Substring(12, 3);
            return string.Format(@"{0}\{1}.{2}", directory, baseName, extension);
        }

        public string saveInProxyBaseDir(string proxyBaseDir)
        {
            string destpath = Path.Combine(proxyBaseDir, getProxyFilePath());

            using (FileStream rcsFstream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // Skipping the 60 header bytes copies only the payload. An existing destination
                // file is overwritten, and its three timestamps are then set to the header date.
                rcsFstream.Seek(60, SeekOrigin.Begin);
                Directory.CreateDirectory(Path.GetDirectoryName(destpath));
                using (FileStream ft = new FileStream(destpath, FileMode.Create, FileAccess.ReadWrite))
                {
                    rcsFstream.CopyTo(ft);
                }
            }
            File.SetLastWriteTime(destpath, this.Filedate);
            File.SetCreationTime(destpath, this.Filedate);
            File.SetLastAccessTime(destpath, this.Filedate);
            return destpath;
        }
    }
    }
