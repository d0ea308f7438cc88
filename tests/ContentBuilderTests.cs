/*
 * Runs ContentBuilder against real archives in a test dump folder. It checks where directory, file
 * and string content are written, which entries each archive holds, and how cids of the same type
 * merge on one object. Builders that return a cid without attaching it are checked too, as are
 * missing paths.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using psadumpschema;
using psadumpschema.Types;
using Xunit;

namespace psa9dumpagent.Tests
{
    public class ContentBuilderTests
    {
        /// <summary>
        /// Opens the cid's only archive file under DumpDir/path and lists its entry names sorted,
        /// so the order of archiving does not matter. Single fails if the cid holds several files.
        /// </summary>
        static string[] Entries(TestAgent t, Cid cid)
        {
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(t.DumpDir, cid.path, cid.ContentFile.Single().Value)))
                return zip.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void ContentIsZippedUnderTheOwnerAndAttachedToTheObject()
        {
            using (TestAgent t = new TestAgent())
            {
                ContentBuilder content = t.Agent.CreateContentBuilder();
                Site site = new Site { id = "1", name = "example.com" };
                Mailsystem mailSystem = new Mailsystem();
                // ServerFile returns the full path of the file it writes. dir is the shared "site"
                // folder, which holds a.txt and the subfolder b.
                string file = t.ServerFile("site/a.txt", "a");
                string dir = Path.GetDirectoryName(file);
                t.ServerFile("site/b/c.txt", "c");

                // The whole folder is archived under sites/<site name> as "<prefix>_<site name>".
                // The assertions below check for "all_example.com".
                Assert.True(content.AddDirectoryToContent(mailSystem, CidType.MAILBOXCONTENT, dir, site, "all"));
                // The trailing array limits the archive to those subfolders, so only b/c.txt goes
                // in.
                Assert.True(content.AddDirectoryToContent(mailSystem, CidType.MAILBOX, dir, site, "some", new[] { "b" }));
                Assert.True(content.AddFileToContent(mailSystem, CidType.Spamassassin_content, file, site, "file"));
                // Keeps the first archive's size. The file is then made longer and archived again
                // under the same type.
                long firstSize = content.GetCidByType(mailSystem, CidType.Spamassassin_content).ContentFile.Single().size;
                // The second add must update the one existing file entry to the new archive length
                // rather than add a second entry, so its size differs and matches the file on
                // disk.
                File.WriteAllText(file, "a longer text, archived again");
                Assert.True(content.AddFileToContent(mailSystem, CidType.Spamassassin_content, file, site, "file"));
                ContentFile again = mailSystem.content.cid.Single(c => c.type.Value == CidType.Spamassassin_content).ContentFile.Single();
                Assert.NotEqual(firstSize, again.size);
                Assert.Equal(new FileInfo(Path.Combine(t.DumpDir, "sites", "example.com", again.Value)).Length, again.size);
                Cid all = content.GetCidByType(mailSystem, CidType.MAILBOXCONTENT);
                Assert.Equal(Path.Combine("sites", "example.com"), all.path);
                Assert.Equal("all_example.com", all.ContentFile.Single().Value);
                Assert.Equal(new FileInfo(Path.Combine(t.DumpDir, all.path, "all_example.com")).Length, all.ContentFile.Single().size);
                Assert.Equal(new[] { "a.txt", "b/c.txt" }, Entries(t, all));
                Assert.Equal(new[] { "b/c.txt" }, Entries(t, content.GetCidByType(mailSystem, CidType.MAILBOX)));
                Assert.Equal(new[] { "a.txt" }, Entries(t, content.GetCidByType(mailSystem, CidType.Spamassassin_content)));

                // AddDirectoryCid and AddFileCid only build and return a cid. The object's content
                // stays null.
                Mailsystem other = new Mailsystem();
                Assert.Equal(new[] { "a.txt", "b/c.txt" }, Entries(t, content.AddDirectoryCid(other, CidType.MAILBOX, dir, "dir")));
                Assert.Equal(new[] { "a.txt" }, Entries(t, content.AddFileCid(other, CidType.MAILBOX, file, "file")));
                Assert.Null(other.content);

                // A missing folder gives false and a missing file gives null, and neither attaches
                // anything.
                Assert.False(content.AddDirectoryToContent(other, CidType.MAILBOX, Path.Combine(dir, "none"), site, "none"));
                Assert.Null(content.AddFileCid(other, CidType.MAILBOX, Path.Combine(dir, "none.txt"), "none"));
                Assert.Null(other.content);
            }
        }

        [Fact]
        public void StringDataIsStoredAsLinesAndItsTemporaryFileRemoved()
        {
            using (TestAgent t = new TestAgent())
            {
                Mailsystem mailSystem = new Mailsystem();
                // Each string becomes one line of a single archived file.
                Assert.True(t.Agent.CreateContentBuilder().AddStringDataToContent(mailSystem, CidType.MAILBOX, new[] { "one", "two" },
                    new Site { name = "example.com" }, "lines"));

                Cid cid = mailSystem.content.cid.Single();
                using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(t.DumpDir, cid.path, cid.ContentFile.Single().Value)))
                {
                    ZipArchiveEntry entry = zip.Entries.Single();
                    // "\r" is stripped so the check holds on platforms that end lines with CRLF.
                    // Each line, the last included, ends in a line break.
                    Assert.Equal("one\ntwo\n", new StreamReader(entry.Open()).ReadToEnd().Replace("\r", ""));
                    // The temporary file the lines were written to, named like the archive entry,
                    // must be gone from the temp folder afterwards.
                    Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), entry.Name)));
                }
            }
        }

        /// <summary>
        /// Builds an unattached cid with no path, in which every named file has size 2.
        /// </summary>
        static Cid Cid(CidType type, params string[] files)
        {
            return new Cid { type = new CidTypeEntity(type), ContentFile = files.Select(f => new ContentFile { Value = f, size = 2 }).ToArray() };
        }

        [Fact]
        public void CidsOfOneTypeAreMergedByFile()
        {
            using (TestAgent t = new TestAgent())
            {
                ContentBuilder content = t.Agent.CreateContentBuilder();
                Mailsystem mailSystem = new Mailsystem();
                // Trace: cid a:2 b:1 is added first. Next, b:2 c:2 updates b to 2 and is appended
                // holding only c. Then a:2 adds nothing new. The Spamassassin_content cid stays
                // separate because its type differs.
                Cid first = Cid(CidType.MAILBOX, "a", "b");
                first.ContentFile[1].size = 1;
                content.AddCidToObjectContent(mailSystem, first);
                content.AddCidToObjectContent(mailSystem, Cid(CidType.MAILBOX, "b", "c"));
                content.AddCidToObjectContent(mailSystem, Cid(CidType.MAILBOX, "a"));
                content.AddCidToObjectContent(mailSystem, Cid(CidType.Spamassassin_content, "a"));

                Assert.Equal(new[] { "MAILBOX a:2 b:2", "MAILBOX c:2", "Spamassassin_content a:2" },
                    mailSystem.content.cid.Select(c => c.type.Value + " " + string.Join(" ", c.ContentFile.Select(f => f.Value + ":" + f.size))));
            }
        }
    }
}
