/*
 * Reads a file of back-to-back records, each an 88-byte big-endian header followed by a payload
 * whose length the header gives, into a list of RDUResource entries. Each entry is linked to an
 * instance that the supplied RDUXpi looks up by domain, class and database instance. Parsing runs
 * in the constructor; callers then find resources by object id, add, remove or replace them.
 * saveToFile writes the list back in the same header layout, and each resource writes its own
 * payload after its header.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TalbeNor.Radia.Server.RadDbUtil
{
    public class RDUXpr
    {
        private string               _pathToFile;
        private RDUXpi               _instances;
        private List<RDUResource>    _resources;

        /// <summary>
        /// Starts with an empty resource list so that parsing can append to it.
        /// </summary>
        private RDUXpr()
	    {
            _instances = null;
            _resources = new List<RDUResource>();
        }

        /// <summary>
        /// Parses straight away, so it can throw FileNotFoundException or ArgumentException;
        /// xpiFile must be non-null because every record is looked up in it.
        /// </summary>
        public RDUXpr(RDUXpi xpiFile, String pathToXpr) : this()
        {
            this._pathToFile = pathToXpr;
            this._instances = xpiFile;
            parseXprFile(_pathToFile);
        }

        public String filePath
        {
            get { return _pathToFile; }
        }

        private void parseXprFile(string pathToXpr)
        {
            if (!File.Exists(pathToXpr))
                throw new FileNotFoundException(pathToXpr);

            using (FileStream fs = File.Open(pathToXpr, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (BinaryReader br = new BinaryReader(fs))
            {
                // Check header
                if (hasBinaryHeader(br))
                    throw new ArgumentException("does not work with binary header");
                // The probe read two bytes, so rewind before the next check.
                fs.Seek(0, SeekOrigin.Begin);

                if (hasTextHeader(br))
                    throw new ArgumentException("does not work with text header");
                // Rewind again, because records start at byte 0.
                fs.Seek(0, SeekOrigin.Begin);

                while (br.PeekChar() >= 0)
                {
                    ushort headerLength = readUshortBigEndian(br);  // Column 0  0.. 1
                    byte[] headerFlags = br.ReadBytes(2);           // Column 2  2.. 3
                    string domain = System.Text.Encoding.UTF8.GetString(br.ReadBytes(8));       // Column 4  4..11
                    string objectId = System.Text.Encoding.UTF8.GetString(br.ReadBytes(12));    // Column 12 12..23
                    uint size = readUintBigEndian(br);                                  // Column 24 24..27
                    string date = System.Text.Encoding.UTF8.GetString(br.ReadBytes(8));         // Column 28 28..35
                    string time = System.Text.Encoding.UTF8.GetString(br.ReadBytes(8));         // Column 36 36..43
                    string classname = System.Text.Encoding.UTF8.GetString(br.ReadBytes(8));    // Column 44 44..51
                    string dbInstance = System.Text.Encoding.UTF8.GetString(br.ReadBytes(32));  // Column 52 52..83
                    ushort headerBlockSize = readUshortBigEndian(br);                   // Column 84 84..85
                    byte[] headerUnused = br.ReadBytes(2);                              // Column 86 86..87

                    // Fixed-width fields are space-padded, which writeStringWithMinChars also
                    // does, so they are trimmed before the lookup and before they are stored.
                    RDUInstance instance = _instances.getInstanceByDCI(domain.Trim(), classname.Trim(), dbInstance.Trim());

                    // Here fs.Position is the start of the payload, just past the 88-byte header;
                    // the resource keeps this offset to reach its bytes later.
                    _resources.Add(new RDUResource(pathToXpr, headerLength, headerFlags, domain.Trim(), objectId.Trim(), size, date.Trim(), time.Trim(), classname.Trim(), dbInstance.Trim(), headerBlockSize, headerUnused, (ulong)fs.Position, instance));

                    // Skips the payload to the next header: a record at 0 with size 100 has its
                    // payload at 88..187, so the next header begins at 188.
                    fs.Seek(size, SeekOrigin.Current);
                }

            }
        }

        private bool hasBinaryHeader(BinaryReader br)
        {
            short isBinary = br.ReadInt16();
            // ReadInt16 is little-endian, so 0x0100 matches the bytes 00 01 at the start of the
            // file.
            if (isBinary == 0x0100)
                return true;
            else
                return false;
        }

        private bool hasTextHeader(BinaryReader br)
        {
            byte[] magic = br.ReadBytes(4);
            // Compares the first four bytes, decoded as UTF-8, with the text "0256".
            if (System.Text.Encoding.UTF8.GetString(magic).Equals("0256"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reversing assumes a little-endian host for BitConverter: the bytes 01 02 become 02 01,
        /// which reads as 0x0102 = 258.
        /// </summary>
        private ushort readUshortBigEndian(BinaryReader br)
        {
            byte[] ushortBytes = br.ReadBytes(2);
            Array.Reverse(ushortBytes);
            return BitConverter.ToUInt16(ushortBytes, 0);
        }

        /// <summary>
        /// Inverse of readUshortBigEndian: the value is written most significant byte first.
        /// </summary>
        private void writeUshortBigEndian(BinaryWriter bw, ushort value)
        {
            // convert from little endian to big endian
            byte[] valueBytes = BitConverter.GetBytes(value);
            Array.Reverse(valueBytes);
            bw.Write(valueBytes);
        }

        private uint readUintBigEndian(BinaryReader br)
        {
            byte[] uintBytes = br.ReadBytes(4);
            Array.Reverse(uintBytes);
            return BitConverter.ToUInt32(uintBytes, 0);
        }

        /// <summary>
        /// Inverse of readUintBigEndian: four bytes, most significant first.
        /// </summary>
        private void writeUintBigEndian(BinaryWriter bw, uint value)
        {
            byte[] valueBytes = BitConverter.GetBytes(value);
            Array.Reverse(valueBytes);
            bw.Write(valueBytes);
        }

        /// <summary>
        /// String to write into memory stream, if the string is shorter than minChar
        /// the rest of the bytes are filled with spaces ' '. The stream gets minChars
        /// bytes.
        /// </summary>
        /// <param name="value">string that should be written</param>
        /// <param name="minChars">number of bytes to write into stream</param>
        private void writeStringWithMinChars(BinaryWriter bw, string value, int minChars)
        {
            // A value whose UTF-8 bytes exceed minChars makes CopyTo throw; "ABC" with minChars 8
            // gives "ABC" followed by five spaces.
            byte[] buffer = new byte[minChars];

            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = 32; // fill with space ' '
            System.Text.Encoding.UTF8.GetBytes(value).CopyTo(buffer, 0);

            bw.Write(buffer);
        }

        /// <summary>
        /// Linear search that returns the first exact match on the trimmed object id, or null.
        /// </summary>
        public RDUResource getResourceByObjectId(string objId)
        {
            foreach (RDUResource ress in _resources)
            {
                if (ress.ObjectId.Equals(objId))
                {
                    return ress;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the resource's content changes; the list and its order stay as they are.
        /// </summary>
        public void replaceResource(RDUResource oldResource, string newFilePath)
        {
            if (!File.Exists(newFilePath))
                throw new FileNotFoundException(newFilePath);
            
            oldResource.compressFileToResource(newFilePath);
        }

        /// <summary>
        /// File.Create overwrites any existing file. Fields go out in the order parseXprFile reads
        /// them. HeaderFlags and HeaderUnused must stay 2 bytes, and the payload must be Size
        /// bytes, or later headers shift.
        /// </summary>
        public void saveToFile(string fileName)
        {
            using (FileStream fs = File.Create(fileName))
            using (BinaryWriter bw = new BinaryWriter(fs))
            {
                foreach (RDUResource res in _resources)
                {

                    writeUshortBigEndian(bw, res.HeaderLength);
                    bw.Write(res.HeaderFlags);
                    writeStringWithMinChars(bw, res.Domain, 8);
                    writeStringWithMinChars(bw, res.ObjectId, 12);
                    writeUintBigEndian(bw, res.Size);
                    writeStringWithMinChars(bw, res.Date, 8);
                    writeStringWithMinChars(bw, res.Time, 8);
                    writeStringWithMinChars(bw, res.Class, 8);
                    writeStringWithMinChars(bw, res.DBInstance, 32);
                    writeUshortBigEndian(bw, res.HeaderBlockSize);
                    bw.Write(res.HeaderUnused);
                    res.writeBytesToStream(bw);
                }
            }
        }

        /// <summary>
        /// List.Remove drops the first equal entry and does nothing if there is none.
        /// </summary>
        public void deleteResource(RDUResource delResource)
        {
            _resources.Remove(delResource);
        }

        /// <summary>
        /// New resources are appended, so they are saved after all existing records.
        /// </summary>
        public void addResource(RDUResource newResource)
        {
            _resources.Add(newResource);
        }
    }
}
