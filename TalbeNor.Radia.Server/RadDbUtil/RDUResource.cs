using System;
using System.IO;
using System.Security.Cryptography;
using Ionic.Zlib;

namespace TalbeNor.Radia.Server.RadDbUtil
{
    /// <summary>
    /// One resource of the .xpr file: its 88-byte header and Size data bytes. The data is a 4-byte
    /// big-endian CRC-32 of the uncompressed file followed by the file as a zlib stream. Until new
    /// data is set, the data stays in the .xpr file at its data offset.
    /// </summary>
    public class RDUResource
    {
        private string _xprPath;
        private ulong _dataOffset;
        private byte[] _newData;
        private RDUInstance _instance;

        public RDUResource(string xprPath, ushort headerLength, byte[] headerFlags, string domain, string objectId,
                           uint size, string date, string time, string className, string dbInstance,
                           ushort headerBlockSize, byte[] headerUnused, ulong dataOffset, RDUInstance instance)
        {
            _xprPath = xprPath;
            HeaderLength = headerLength;
            HeaderFlags = headerFlags;
            Domain = domain;
            ObjectId = objectId;
            Size = size;
            Date = date;
            Time = time;
            Class = className;
            DBInstance = dbInstance;
            HeaderBlockSize = headerBlockSize;
            HeaderUnused = headerUnused;
            _dataOffset = dataOffset;
            _instance = instance;
            if (instance != null)
                instance.setResInstance(this);
        }

        /// <summary>
        /// A new resource for the instance, holding the compressed file.
        /// </summary>
        public RDUResource(string xprPath, RDUInstance instance, string pathToFile)
            : this(xprPath, 88, new byte[2], instance.DOMAIN, instance.OBJECTID, 0, "", "", instance.CLASS,
                   instance.INSTANCE, 0, new byte[2], 0, instance)
        {
            compressFileToResource(pathToFile);
        }

        public ushort HeaderLength { get; private set; }
        public byte[] HeaderFlags { get; private set; }
        public string Domain { get; set; }
        public string ObjectId { get; private set; }
        public uint Size { get; private set; }
        public string Date { get; private set; }
        public string Time { get; private set; }
        public string Class { get; private set; }
        public string DBInstance { get; private set; }
        public ushort HeaderBlockSize { get; private set; }
        public byte[] HeaderUnused { get; private set; }

        /// <summary>
        /// The CRC-32 of the uncompressed file, from the data header.
        /// </summary>
        public uint dataHeaderDataChecksum
        {
            get
            {
                byte[] head = readData(4);
                return (uint)(head[0] << 24 | head[1] << 16 | head[2] << 8 | head[3]);
            }
        }

        /// <summary>
        /// The new data when there is some, else the first count data bytes from the .xpr file.
        /// </summary>
        private byte[] readData(int count)
        {
            if (_newData != null)
                return _newData;
            using (FileStream fs = new FileStream(_xprPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (BinaryReader br = new BinaryReader(fs))
            {
                fs.Seek((long)_dataOffset, SeekOrigin.Begin);
                return br.ReadBytes(count);
            }
        }

        /// <summary>
        /// Makes the file this resource's data and updates the header and the instance's size,
        /// checksum and date values.
        /// </summary>
        public void compressFileToResource(string pathToFile)
        {
            byte[] fileBytes = File.ReadAllBytes(pathToFile);
            uint crc = RDUInstance.getCrc32ValueFromByteArray(fileBytes);
            byte[] compressed = ZlibStream.CompressBuffer(fileBytes);

            _newData = new byte[4 + compressed.Length];
            _newData[0] = (byte)(crc >> 24);
            _newData[1] = (byte)(crc >> 16);
            _newData[2] = (byte)(crc >> 8);
            _newData[3] = (byte)crc;
            compressed.CopyTo(_newData, 4);
            Size = (uint)_newData.Length;

            DateTime writeTime = File.GetLastWriteTime(pathToFile);
            Date = writeTime.ToString("yyyyMMdd");
            Time = writeTime.ToString("HH:mm:ss");

            if (_instance != null)
            {
                _instance.setSizeValues((uint)fileBytes.Length, (uint)compressed.Length);
                _instance.setCrcValue(crc);
                using (MD5 md5 = MD5.Create())
                    _instance.setMd5Value(BitConverter.ToString(md5.ComputeHash(fileBytes)).Replace("-", ""));
                _instance.setResourceDateTime(writeTime);
            }
        }

        public void writeBytesToStream(BinaryWriter bw)
        {
            bw.Write(readData((int)Size));
        }
    }
}
