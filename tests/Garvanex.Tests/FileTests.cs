/*
 * Tests the file helpers in Misc against a temp tree built for each test: src holds a 3-byte file
 * at its top and a 5-byte file two folders down. Each class instance makes a uniquely named root
 * and deletes it recursively on dispose.
 */
using System;
using System.IO;
using Garvanex.Infrastructure.Utililities;
using Xunit;

public class FileTests : IDisposable
{
	private readonly string _root = Path.Combine(Path.GetTempPath(), "GarvanexFileTests" + Guid.NewGuid().ToString("N"));

	public FileTests()
	{
		Directory.CreateDirectory(Path.Combine(_root, "src", "a", "b"));
		File.WriteAllBytes(Path.Combine(_root, "src", "one"), new byte[3]);
		File.WriteAllBytes(Path.Combine(_root, "src", "a", "b", "two"), new byte[5]);
	}

	public void Dispose() => Directory.Delete(_root, true);

	private string P(params string[] parts) => Path.Combine(_root, Path.Combine(parts));

	[Fact]
	public void CopiesATreeAndMeasuresIt()
	{
		Directory.CreateDirectory(P("dst"));
		// The destination folder must already exist; the copy recreates the subfolders beneath it.
		Misc.CopyFilesRecursively(P("src"), P("dst"));

		Assert.Equal(5, new FileInfo(P("dst", "a", "b", "two")).Length);
		// The size sums every file under the folder, 3 + 5 = 8, and a missing folder gives 0.
		Assert.Equal(8, Misc.CalculateDirectorySize(P("dst")));
		Assert.Equal(0, Misc.CalculateDirectorySize(P("missing")));
	}

	[Fact]
	public void CopyFilesRecursivelyDoesNotOverwrite()
	{
		Directory.CreateDirectory(P("dst"));
		File.WriteAllText(P("dst", "one"), "kept");

		// An existing file with the same name stops the copy with an IOException and keeps its
		// content.
		Assert.Throws<IOException>(() => Misc.CopyFilesRecursively(P("src"), P("dst")));
		Assert.Equal("kept", File.ReadAllText(P("dst", "one")));
	}

	[Fact]
	public void CopyFileCreatesTheFolderOverwritesAndReportsFailures()
	{
		// Missing folders of the target path are created.
		Misc.CopyFile(P("src", "one"), P("new", "deep", "one"));
		File.WriteAllText(P("new", "deep", "one"), "old");
		// CopyFile overwrites an existing target, so the 5-byte file replaces the old text.
		Misc.CopyFile(P("src", "a", "b", "two"), P("new", "deep", "one"));
		Assert.Equal(5, new FileInfo(P("new", "deep", "one")).Length);

		Assert.Throws<FileNotFoundException>(() => Misc.CopyFile(P("src", "missing"), P("new", "x")));
		// A missing source throws before any target file is made.
		Assert.False(File.Exists(P("new", "x")));
	}

	[Fact]
	public void CopyToArrayReadsTheRestOfTheStream()
	{
		var stream = new MemoryStream(new byte[] { 1, 2, 3, 4 }) { Position = 1 };

		// Only the bytes from the current position to the end are copied.
		Assert.Equal(new byte[] { 2, 3, 4 }, stream.CopyToArray());
	}
}
