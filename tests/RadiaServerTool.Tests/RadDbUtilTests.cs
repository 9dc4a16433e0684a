/*
 * Builds a small export on disk and checks RDUFile loading, browsing, editing, saving and MSI
 * index repair against it. SampleExport writes the three parts a load reads from one base path:
 * class definitions in .xpc, instance lines in .xpi and zlib-compressed resources in .xpr, linked
 * by ZOBJID. The tests load the export, change it in memory, save it with saveToNewFile and load
 * the result again, so each round trip checks the writer against the reader. Content turns a
 * resource back into text for the asserts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zlib;
using TalbeNor.Radia.Server.RadDbUtil;
using Xunit;

namespace RadiaServerTool.Tests
{
    /// <summary>
    /// Writes a small export: a package with its ACP package, a file of the ACP, the package's
    /// msiacp.idx and one MSI file, each file with a resource in the .xpr.
    /// </summary>
    public static class SampleExport
    {
        /// <summary>
        /// The placeholders are {0} for the four-digit entry, {1} for the attribute name, {2} for
        /// the type and {3} for the default; SIZE and the flags are fixed.
        /// </summary>
        const string Attrs = "ENTRY=\"{0}\",NAME=\"{1}\",SIZE=\"32\",MFLAG=\"\",CFLAG=\"\",TYPE=\"{2}\",COMMENT=\"\",DEFAULT=\"{3}\",";

        static string ClassLine(string cls)
        {
            // DESC repeats the class name, which the MSI class assertion reads back.
            return "FILE=\"PRIMARY\",DOMAIN=\"SOFTWARE\",CLASS=\"" + cls + "\",DATE=\"20150101\",DESC=\"" + cls + "\",";
        }

        static string FileInstance(string cls, string name, string objId, string file)
        {
            // ZRSCSIZE 5 and ZCMPSIZE 13 are written for every file instance whatever its content;
            // the repaired index shows them as 00000000005 and 00000000013.
            return "FILE=\"PRIMARY\",DOMAIN=\"SOFTWARE\",CLASS=\"" + cls + "\",INSTANCE=\"" + name + "\",ZOBJID=\"" + objId
                + "\",ZRSCCFIL=\"" + file + "\",ZRSCSIZE=\"5\",ZCMPSIZE=\"13\",ZRSCDATE=\"20150101\",ZRSCTIME=\"10:00:00\","
                + "ZOBJRCRC=\"\",ZRSCSIG=\"\",SIGTYPE=\"\",ZOBJRSIZ=\"\"";
        }

        public static string Write(string dir)
        {
            string basePath = Path.Combine(dir, "export");
            // These nine attributes take entries 0009 to 0017 in both the FILE class and the MSI
            // class.
            string[] fileAttrs = { "ZRSCCFIL", "ZRSCSIZE", "ZCMPSIZE", "ZRSCDATE", "ZRSCTIME", "ZOBJRCRC", "ZRSCSIG", "SIGTYPE", "ZOBJRSIZ" };
            StringBuilder xpc = new StringBuilder();
            xpc.AppendLine(ClassLine("PACKAGE"));
            xpc.AppendLine(string.Format(Attrs, "0009", "ZOBJDATE", "V", ""));
            xpc.AppendLine(string.Format(Attrs, "0010", "ZOBJTIME", "V", ""));
            // _ALWAYS_ and _ALSO_ have type C. For APP only the _ALWAYS_ value appears in
            // Connections, because its _ALSO_ holds _NONE_.
            xpc.AppendLine(string.Format(Attrs, "0011", "_ALWAYS_", "C", "_NONE_"));
            xpc.AppendLine(string.Format(Attrs, "0012", "_ALSO_", "C", ""));
            foreach (string cls in new[] { "FILE", "MSI" })
            {
                xpc.AppendLine(ClassLine(cls));
                for (int i = 0; i < fileAttrs.Length; i++)
                    xpc.AppendLine(string.Format(Attrs, (9 + i).ToString("D4"), fileAttrs[i], "V", ""));
            }
            File.WriteAllText(basePath + ".xpc", xpc.ToString());

            // APP connects by a full domain path. APP_ACP uses "FILE.A1_FILE" without a domain,
            // which getFdciPathFromConnection completes from the owning instance.
            File.WriteAllLines(basePath + ".xpi", new[]
            {
                "FILE=\"PRIMARY\",DOMAIN=\"SOFTWARE\",CLASS=\"PACKAGE\",INSTANCE=\"APP\",ZOBJID=\"P1\",ZOBJDATE=\"20150102\",ZOBJTIME=\"11:00:00\",_ALWAYS_=\"SOFTWARE.MSI.P1_SETUP\",_ALSO_=\"_NONE_\"",
                "FILE=\"PRIMARY\",DOMAIN=\"SOFTWARE\",CLASS=\"PACKAGE\",INSTANCE=\"APP_ACP\",ZOBJID=\"A1\",ZOBJDATE=\"20150103\",ZOBJTIME=\"12:00:00\",_ALWAYS_=\"FILE.A1_FILE\",_ALSO_=\"\"",
                FileInstance("FILE", "A1_FILE", "F1", "readme.txt"),
                FileInstance("MSI", "P1_IDX", "M1", "MSIACP.IDX"),
                FileInstance("MSI", "P1_SETUP", "M2", "setup.msi"),
            });

            using (BinaryWriter bw = new BinaryWriter(File.Create(basePath + ".xpr")))
            {
                // Each resource's object id matches the ZOBJID of its instance line, which is how
                // getResourceByObjectId and resourceInstance find it.
                WriteResource(bw, "FILE", "A1_FILE", "F1", "hello");
                WriteResource(bw, "MSI", "P1_IDX", "M1", "old index");
                WriteResource(bw, "MSI", "P1_SETUP", "M2", "msi data");
            }
            return basePath;
        }

        static byte[] Field(string text, int width)
        {
            // PadRight never truncates, so callers keep each text within its width or every later
            // field shifts.
            return Encoding.ASCII.GetBytes(text.PadRight(width));
        }

        static byte[] BigEndian(uint value)
        {
            // The most significant byte comes first, so 0x00000011 becomes 00 00 00 11.
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// Writes one record: four fixed leading bytes, then space-padded ASCII domain and object
        /// id, and a big-endian length equal to the compressed size plus 4. Date, time, class and
        /// instance follow, then four zero bytes, the big-endian CRC-32 of the uncompressed bytes,
        /// and the zlib data.
        /// </summary>
        static void WriteResource(BinaryWriter bw, string cls, string instance, string objId, string content)
        {
            byte[] data = Encoding.ASCII.GetBytes(content);
            byte[] compressed = ZlibStream.CompressBuffer(data);
            bw.Write(new byte[] { 0, 88, 0, 0 });
            bw.Write(Field("SOFTWARE", 8));
            bw.Write(Field(objId, 12));
            bw.Write(BigEndian((uint)compressed.Length + 4));
            bw.Write(Field("20150101", 8));
            bw.Write(Field("10:00:00", 8));
            bw.Write(Field(cls, 8));
            bw.Write(Field(instance, 32));
            bw.Write(new byte[4]);
            bw.Write(BigEndian((uint)new Ionic.Crc.CRC32().GetCrc32(new MemoryStream(data))));
            bw.Write(compressed);
        }

        /// <summary>
        /// The uncompressed file a resource holds, read back through a saved .xpr.
        /// </summary>
        public static string Content(RDUResource res)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                res.writeBytesToStream(new BinaryWriter(ms));
                byte[] data = ms.ToArray();
                // writeBytesToStream puts four bytes ahead of the zlib data, and skipping them
                // leaves the compressed payload.
                return Encoding.ASCII.GetString(ZlibStream.UncompressBuffer(data.Skip(4).ToArray()));
            }
        }
    }

    public class RDUFileTests
    {
        [Fact]
        public void RDUFile_LoadsAndBrowsesAnExport()
        {
            RDUFile export = new RDUFile(SampleExport.Write(SampleLogs.NewFolder()));

            // The class keys keep the order of the .xpc file.
            Assert.Equal(new[] { "PACKAGE", "FILE", "MSI" }, export.Domains["SOFTWARE"].Keys);
            Assert.Equal(3, export.getClassesForDomain("SOFTWARE").Length);
            Assert.Equal("MSI", export.getClassByDomainAndName("SOFTWARE", "MSI").DESC);
            Assert.Null(export.getClassByDomainAndName("SOFTWARE", "NONE"));

            RDUInstance app = export.getInstanceByFdci("SOFTWARE.PACKAGE.APP");
            // The same object is found with or without the leading PRIMARY, and also by domain,
            // class and object id.
            Assert.Same(app, export.getInstanceByFdci("PRIMARY.SOFTWARE.PACKAGE.APP"));
            Assert.Same(app, export.getInstanceByObjectId("SOFTWARE", "PACKAGE", "P1"));
            Assert.Equal(new[] { "SOFTWARE.MSI.P1_SETUP" }, app.Connections);
            // The short connection "FILE.A1_FILE" gains the owning instance's file and domain,
            // giving a four-part path.
            Assert.Equal("PRIMARY.SOFTWARE.FILE.A1_FILE",
                         RDUInstance.getFdciPathFromConnection(app, export.getInstanceByFdci("SOFTWARE.PACKAGE.APP_ACP").Connections[0]));

            // Wildcards apply to each dot-separated part: a three-part pattern leaves out the
            // file, and a four-part pattern includes it.
            Assert.Equal(new[] { "APP", "APP_ACP" }, export.getInstancesByWildcardFdci("SOFTWARE.PACK*.*").Select(i => i.INSTANCE));
            Assert.Equal(new[] { "P1_SETUP" }, export.getInstancesByWildcardFdci("*.SOFTWARE.MSI.*SET*").Select(i => i.INSTANCE));

            RDUResource res = export.getResourceByObjectId("F1");
            Assert.Same(res, export.getInstanceByFdci("SOFTWARE.FILE.A1_FILE").resourceInstance);
            Assert.Equal("hello", SampleExport.Content(res));
            // This is the checksum field WriteResource stored from the uncompressed "hello"; the
            // repaired index lists the same value for F1.
            Assert.Equal(0x3610A686u, res.dataHeaderDataChecksum);
        }

        [Fact]
        public void RDUFile_ChangeDomainReplaceResourceAndSaveLoadBack()
        {
            string dir = SampleLogs.NewFolder();
            RDUFile export = new RDUFile(SampleExport.Write(dir));
            // changeDomain renames the domain key and the domain inside connections, and the old
            // key disappears.
            export.changeDomain("SOFTWARE", "NEWSW");

            RDUInstance app = export.getInstanceByFdci("NEWSW.PACKAGE.APP");
            Assert.Equal(new[] { "NEWSW.MSI.P1_SETUP" }, app.Connections);
            Assert.False(export.Domains.ContainsKey("SOFTWARE"));
            Assert.Equal(3, export.getClassesForDomain("NEWSW").Length);

            string newFile = Path.Combine(dir, "new.txt");
            File.WriteAllText(newFile, "replaced content");
            File.SetLastWriteTime(newFile, new DateTime(2016, 5, 6, 7, 8, 9));
            RDUInstance file = export.getInstanceByFdci("NEWSW.FILE.A1_FILE");
            // "replaced content" is 16 characters long, giving ZRSCSIZE 16. The file's last write
            // time gives ZRSCDATE 20160506 and, after saving, the resource Time 07:08:09. SIGTYPE
            // becomes MD5.
            export.replaceResource(file.resourceInstance, newFile);
            Assert.Equal("16", file.getAttributeByName("ZRSCSIZE"));
            Assert.Equal("20160506", file.getAttributeByName("ZRSCDATE"));
            Assert.Equal("MD5", file.getAttributeByName("SIGTYPE"));

            export.saveToNewFile(Path.Combine(dir, "saved"));
            RDUFile saved = new RDUFile(Path.Combine(dir, "saved"));
            RDUInstance savedFile = saved.getInstanceByFdci("NEWSW.FILE.A1_FILE");
            // After saving and reloading, the instance line matches the in-memory one, and the
            // untouched M2 still decompresses to its original text.
            Assert.Equal(file.getInstanceLine(), savedFile.getInstanceLine());
            Assert.Equal("replaced content", SampleExport.Content(savedFile.resourceInstance));
            Assert.Equal("NEWSW", savedFile.resourceInstance.Domain);
            Assert.Equal("07:08:09", savedFile.resourceInstance.Time);
            Assert.Equal("msi data", SampleExport.Content(saved.getResourceByObjectId("M2")));
            Assert.Equal(new[] { "NEWSW.MSI.P1_SETUP" }, saved.getInstanceByFdci("NEWSW.PACKAGE.APP").Connections);
        }

        [Fact]
        public void RDUFile_AddsAndDeletesInstancesWithTheirResources()
        {
            string dir = SampleLogs.NewFolder();
            RDUFile export = new RDUFile(SampleExport.Write(dir));
            RDUInstance template = export.getInstanceByFdci("SOFTWARE.FILE.A1_FILE");

            RDUInstance added = template.cloneInstance();
            // renameInstanceByCrcValue is given prefix A1 and attribute ZRSCCFIL, so that
            // attribute is set before the call. The resulting name matches A1_ followed by eight
            // hex digits.
            added.setAttributeByName("ZOBJID", export.getNewObjectId());
            added.setAttributeByName("ZRSCCFIL", "second.txt");
            added.renameInstanceByCrcValue("A1", "ZRSCCFIL");
            string content = Path.Combine(dir, "second.txt");
            File.WriteAllText(content, "second file");
            // getNewResource builds a resource from the file for the new instance, and addInstance
            // registers both.
            export.addInstance(added, export.getNewResource(added, content));
            Assert.Equal(12, added.OBJECTID.Length);
            Assert.Matches("^A1_[0-9A-F]{8}$", added.INSTANCE);

            // Deleting P1_SETUP also drops its resource M2, as the reloaded export shows.
            export.deleteInstance(export.getInstanceByFdci("SOFTWARE.MSI.P1_SETUP"));
            export.saveToNewFile(Path.Combine(dir, "saved"));

            RDUFile saved = new RDUFile(Path.Combine(dir, "saved"));
            RDUInstance reloaded = saved.getInstanceByFdci("SOFTWARE.FILE." + added.INSTANCE);
            Assert.Equal(added.OBJECTID, reloaded.OBJECTID);
            Assert.Equal("second file", SampleExport.Content(reloaded.resourceInstance));
            // The reloaded resource carries the renamed instance in DBInstance.
            Assert.Equal(added.INSTANCE, reloaded.resourceInstance.DBInstance);
            Assert.Null(saved.getInstanceByFdci("SOFTWARE.MSI.P1_SETUP"));
            Assert.Null(saved.getResourceByObjectId("M2"));
        }

        [Fact]
        public void RDUFile_RepairsTheMsiAcpIndex()
        {
            RDUFile export = new RDUFile(SampleExport.Write(SampleLogs.NewFolder()));
            RDUInstance idx = export.getInstanceByFdci("SOFTWARE.MSI.P1_IDX");
            RDUInstance acpFile = export.getInstanceByFdci("SOFTWARE.FILE.A1_FILE");

            // Both the ACP's file and the MSI setup lead to P1_IDX. The ACP file counts as part of
            // the MSI package, and the package instance APP does not.
            Assert.Same(idx, export.getMsiacpidxForInstance(acpFile));
            Assert.Same(idx, export.getMsiacpidxForInstance(export.getInstanceByFdci("SOFTWARE.MSI.P1_SETUP")));
            Assert.True(export.isPartOfMsiPackage(acpFile));
            Assert.False(export.isPartOfMsiPackage(export.getInstanceByFdci("SOFTWARE.PACKAGE.APP")));

            // repairMsiAcpIdx rewrites the content of the index's resource.
            export.repairMsiAcpIdx(idx);
            string[] lines = SampleExport.Content(idx.resourceInstance).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Contains("* ACP PackageID=(A1) created on 2015/01/03 12:00:00           *", lines);
            Assert.Contains("* ACP PackageName [PRIMARY.SOFTWARE.PACKAGE.APP_ACP] *", lines);
            // After six header lines there is one line per file: ZRSCSIZE and ZCMPSIZE zero-padded
            // to eleven digits, date, time, the resource checksum as eight hex digits, object id,
            // domain, class and file name. The index M1 itself is not listed.
            Assert.Equal(new[]
            {
                "00000000005 00000000013 20150101 10:00:00 3610A686 F1 SOFTWARE FILE readme.txt",
                "00000000005 00000000013 20150101 10:00:00 " + export.getResourceByObjectId("M2").dataHeaderDataChecksum.ToString("X8") + " M2 SOFTWARE MSI setup.msi",
            }, lines.Skip(6));
            // A null second argument throws NullReferenceException, and passing a non-index
            // instance such as the package throws ArgumentException.
            Assert.Throws<NullReferenceException>(() => export.repairMsiAcpIdx(idx, null));
            Assert.Throws<ArgumentException>(() => export.repairMsiAcpIdx(export.getInstanceByFdci("SOFTWARE.PACKAGE.APP")));
        }

        [Fact]
        public void RDUFile_ErrorPaths()
        {
            string dir = SampleLogs.NewFolder();
            string basePath = SampleExport.Write(dir);
            // A base path with no export files behind it fails at load.
            Assert.Throws<FileNotFoundException>(() => new RDUFile(Path.Combine(dir, "missing")));

            RDUFile export = new RDUFile(basePath);
            // Paths of two parts or five parts find nothing, and so does an unknown object id.
            Assert.Null(export.getInstanceByFdci("PACKAGE.APP"));
            Assert.Null(export.getInstanceByFdci("A.SOFTWARE.PACKAGE.APP.X"));
            Assert.Empty(export.getInstancesByWildcardFdci("*.*"));
            Assert.Null(export.getInstanceByObjectId("SOFTWARE", "PACKAGE", "NONE"));

            // A class line lacking DOMAIN and CLASS makes the RDUClass constructor throw
            // NullReferenceException.
            Assert.Throws<NullReferenceException>(() => new RDUClass("FILE=\"PRIMARY\",COLOUR=\"red\","));

            // A .xpr whose leading bytes differ from the four WriteResource writes fails the whole
            // load with ArgumentException, whether the file is binary or text.
            File.WriteAllBytes(basePath + ".xpr", new byte[] { 0, 1, 0, 0 });
            Assert.Throws<ArgumentException>(() => new RDUFile(basePath));
            File.WriteAllText(basePath + ".xpr", "0256 text header");
            Assert.Throws<ArgumentException>(() => new RDUFile(basePath));
        }
    }
}
