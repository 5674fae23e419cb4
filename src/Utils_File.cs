/*
 * Static file helpers: the shorter Filename_GetList and File_Copy overloads fill in defaults and
 * forward to fuller overloads, and Filename_GetExtension finds a file's extension by listing its
 * folder. The Zip helpers wrap a DotNetZip ZipFile for create, add and save, in that order. The
 * instance exists only for the IDisposable pattern and holds no state.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.IO;
using System.Windows.Forms;
using Ionic.Zip;

public partial class Utils_File : IDisposable
{
	public Utils_File()
	{
	}

	private void DisposeManaged()
	{
	}

	/// <summary>
	/// Defaults to every file ("*"), with neither the folder path nor the extension kept in the
	/// returned names.
	/// </summary>
	public static String[] Filename_GetList(String path)
	{
		return Filename_GetList(path, "*", FileKeepPath.NO, FileKeepExt.NO);
	}

	public static String[] Filename_GetList(String path, String extension)
	{
		return Filename_GetList(path, extension, FileKeepPath.NO, FileKeepExt.NO);
	}

	public static String[] Filename_GetList(String path, FileKeepPath file_keep_path, FileKeepExt file_keep_ext)
	{
		return Filename_GetList(path, "*", file_keep_path, file_keep_ext);
	}

	/// <summary>
	/// Lists the files in path whose extension is the given one ("*" for any), sorted by name,
	/// each with its folder path and its extension only where asked. A null argument or a missing
	/// folder gives null.
	/// </summary>
	public static String[] Filename_GetList(String path, String extension, FileKeepPath file_keep_path, FileKeepExt file_keep_ext)
	{
		String[] array = null;
		if (path == null || extension == null || !Directory.Exists(path))
		{
			return null;
		}
		array = Directory.GetFiles(path, (extension == "*") ? "*" : "*." + extension);
		Array.Sort(array);
		for (int i = 0; i < array.Length; i++)
		{
			if (file_keep_path == FileKeepPath.NO)
			{
				array[i] = Path.GetFileName(array[i]);
			}
			if (file_keep_ext == FileKeepExt.NO)
			{
				array[i] = Path.ChangeExtension(array[i], null);
			}
		}
		return array;
	}

	public static bool Filename_Exists(String path_and_filename)
	{
		return File.Exists(path_and_filename);
	}

	public static String Filename_GetExtension(String path_and_filename)
	{
		return Filename_GetExtension(Path.GetDirectoryName(path_and_filename), Path.GetFileName(path_and_filename));
	}

	/// <summary>
	/// Lists the folder with extensions kept and returns the extension, dot included, of the first
	/// entry whose name without extension equals filename, compared case-sensitively; e.g. "report"
	/// with "report.pdf" in the folder gives ".pdf". Returns null when either argument is null or
	/// nothing matches.
	/// </summary>
	public static String Filename_GetExtension(String path, String filename)
	{
		String extension = null;
		if (path != null && filename != null)
		{
			String[] array = Filename_GetList(path, FileKeepPath.NO, FileKeepExt.YES);
			if (array != null)
			{
				for (int i = 0; i < array.Length; i++)
				{
					if (String.Compare(filename, Path.GetFileNameWithoutExtension(array[i])) == 0)
					{
						extension = Path.GetExtension(array[i]);
						break;
					}
				}
			}
		}
		return extension;
	}

	public static bool File_Copy(String src_path, String src_filename, String dest_path)
	{
		// Passes null as the fourth argument of the fuller overload.
		return File_Copy(src_path, src_filename, dest_path, null);
	}

	public static bool File_Copy(String src_path_and_filename, String dest_path)
	{
		return File_Copy(Path.GetDirectoryName(src_path_and_filename), Path.GetFileName(src_path_and_filename), dest_path);
	}

	/// <summary>
	/// Copies src_path\src_filename into dest_path, under dest_filename or, when that is null, under
	/// the same name, replacing a file already there. Returns false when the copy fails.
	/// </summary>
	public static bool File_Copy(String src_path, String src_filename, String dest_path, String dest_filename)
	{
		if (dest_filename == null)
		{
			dest_filename = src_filename;
		}
		try
		{
			File.Copy(Path.Combine(src_path, src_filename), Path.Combine(dest_path, dest_filename), true);
		}
		catch (Exception)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Deletes path\filename if it is there.
	/// </summary>
	public static void File_Delete(String path, String filename)
	{
		String path_and_filename = Path.Combine(path, filename);
		if (File.Exists(path_and_filename))
		{
			File.Delete(path_and_filename);
		}
	}

	/// <summary>
	/// Every line of a text file, or null when the file cannot be read.
	/// </summary>
	public static ArrayList File_Text_ReadAll(String path_and_filename)
	{
		try
		{
			return new ArrayList(File.ReadAllLines(path_and_filename));
		}
		catch (Exception)
		{
			return null;
		}
	}

	public static ZipFile Zip_Create()
	{
		return new ZipFile();
	}

	/// <summary>
	/// A null path is ignored; DotNetZip's AddItem adds a file or, for a folder, its contents.
	/// </summary>
	public static void Zip_AddItem(ZipFile zip_file, String path)
	{
		if (path != null)
		{
			zip_file.AddItem(path);
		}
	}

	/// <summary>
	/// Nothing is written when the target name is null.
	/// </summary>
	public static void Zip_Save(ZipFile zip_file, String path_and_filename)
	{
		if (path_and_filename != null)
		{
			zip_file.Save(path_and_filename);
		}
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			DisposeManaged();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
