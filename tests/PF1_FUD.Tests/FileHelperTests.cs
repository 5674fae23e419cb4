/*
 * Exercises the file helpers on a scratch folder that is made anew for each test and deleted in
 * Dispose: listing by extension, copying, reading sectioned text, clearing the debug log and
 * building a zip archive. The constructor writes b.txt before a.txt, so the a, b order expected
 * from the listing does not come from the order of writing.
 */
using System;
using System.IO;
using Ionic.Zip;
using Xunit;

public class FileHelperTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "pf1_files_" + Guid.NewGuid().ToString("N"));

    public FileHelperTests()
    {
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "b.txt"), "b");
        File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
        File.WriteAllText(Path.Combine(dir, "c.bin"), "c");
    }

    public void Dispose()
    {
        // Recursive, because the copy test adds a subfolder.
        Directory.Delete(dir, true);
    }

    [Fact]
    public void FilenameGetList_ListsByExtensionKeepingPathAndExtensionOnlyWhenAsked()
    {
        // By default the path and extension are cut off; with no extension given every file is
        // listed, and a folder that does not exist gives null.
        Assert.Equal(new[] { "a", "b" }, Utils_File.Filename_GetList(dir, "txt"));
        Assert.Equal(new[] { "a", "b", "c" }, Utils_File.Filename_GetList(dir));
        Assert.Equal(new[] { Path.Combine(dir, "c.bin") }, Utils_File.Filename_GetList(dir, "bin", FileKeepPath.YES, FileKeepExt.YES));
        Assert.Null(Utils_File.Filename_GetList(Path.Combine(dir, "missing"), "txt"));
    }

    [Fact]
    public void FileCopy_KeepsTheNameOrTakesANewOne()
    {
        string dest = Path.Combine(dir, "dest");
        Directory.CreateDirectory(dest);

        Assert.True(Utils_File.File_Copy(Path.Combine(dir, "a.txt"), dest));
        Assert.True(Utils_File.File_Copy(dir, "b.txt", dest, "renamed.txt"));
        // A source that does not exist gives false instead of an exception.
        Assert.False(Utils_File.File_Copy(dir, "missing.txt", dest, null));

        Assert.Equal("a", File.ReadAllText(Path.Combine(dest, "a.txt")));
        Assert.Equal("b", File.ReadAllText(Path.Combine(dest, "renamed.txt")));
    }

    [Fact]
    public void TextSections_AreReadWithoutCommentsBlankLinesOrOtherSections()
    {
        string path = Path.Combine(dir, "sections.txt");
        // File_Text_ReadAll keeps all 13 lines as they are, while reading section TWO drops the
        // comment, blank, all-comma and block-commented lines, cuts the trailing note and folds
        // the double space to one.
        File.WriteAllLines(path, new[] { "[SECTION-ONE]", "1", "[SECTION-TWO]", "// a comment", "first  line", "", ",,,", "second // note", "/*", "hidden", "*/", "[SECTION-THREE]", "3" });
        Assert.Equal(13, Utils_File.File_Text_ReadAll(path).Count);
        Assert.Null(Utils_File.File_Text_ReadAll(Path.Combine(dir, "missing.txt")));

        Utils utils = new Utils();
        using (StreamReader reader = utils.File_Text_CreateStreamReader(dir, "sections.txt"))
        {
            // One reader serves both calls, even though THREE lies beyond TWO in the file.
            Assert.True(utils.File_Text_SectionExists(reader, "THREE"));
            Assert.Equal(new object[] { "first line", "second" }, utils.File_Text_SectionRead(reader, "TWO").ToArray());
        }
    }

    [Fact]
    public void DebugLog_DeleteAllFiles_ClosesTodaysFileSoTheNextLineStartsANewOne()
    {
        using (DebugLogFile log = new DebugLogFile("test_" + Guid.NewGuid().ToString("N"), true))
        {
            // After the delete, Add must open a fresh file for today rather than write into the
            // closed one.
            log.DeleteAllFiles();
            log.Add("after the delete");

            Assert.Contains("after the delete", File.ReadAllText(log.Logs_Path_Get() + log.Logs_Filename_Get() + ".log"));
        }
    }

    [Fact]
    public void Zip_AddsAFileAndSavesTheArchive()
    {
        string archive = Path.Combine(dir, "out.zip");
        ZipFile zip = Utils_File.Zip_Create();
        Utils_File.Zip_AddItem(zip, Path.Combine(dir, "a.txt"));
        Utils_File.Zip_Save(zip, archive);

        using (ZipFile read = ZipFile.Read(archive))
        using (MemoryStream content = new MemoryStream())
        {
            ZipEntry entry = Assert.Single(read.Entries);
            // EndsWith because the entry's name may keep the folders of the path that was added.
            Assert.EndsWith("a.txt", entry.FileName);
            entry.Extract(content);
            Assert.Equal("a", System.Text.Encoding.ASCII.GetString(content.ToArray()));
        }
    }
}
