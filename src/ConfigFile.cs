/*
 * Keeps a named settings file of key=value lines in a Config folder under the user's profile. The
 * constructor loads the file into two parallel lists, and SaveToFile, which Dispose also calls,
 * writes the lists back. Typed readers and writers all go through ReadKeyStr and WriteKeyStr, and
 * reading a missing key stores its default so the next save writes it out. The form helpers store
 * a window's location and size under fixed keys and restore them with minimum sizes applied, and
 * text blocks live in separate .txt files beside the .cfg file.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class ConfigFile : IDisposable
{
	private String name;

	private String cfg_path;

	private String cfg_file;

	/// <summary>
	/// Parallel with cfg_values: the key at an index belongs to the value at the same index, so
	/// every add or remove touches both lists.
	/// </summary>
	private ArrayList cfg_keys;

	private ArrayList cfg_values;

	private Point cfg_form_location;

	private Size cfg_form_size;

	private Utils utils;

	public ConfigFile(String filename)
	{
		String[] array = null;
		StreamReader streamReader = null;
		char[] separator;
		String text = null;
		String line = null;
		StreamWriter streamWriter = null;
		name = filename;
		utils = new Utils();

		// The config folder sits at a fixed place under the user's profile and is created on first
		// use, so later saves can write into it.
		string path = System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\" + "Priledor\\PF1_FUD\\";
		cfg_path = path + "Config\\";
		if (!Directory.Exists(cfg_path))
		{
			Directory.CreateDirectory(cfg_path);
		}
		cfg_file = cfg_path + filename;
		// Any extension on the given name is replaced, so "Main" and "Main.ini" both map to
		// Main.cfg.
		cfg_file = Path.ChangeExtension(cfg_file, "cfg");
		if (!File.Exists(cfg_file))
		{
			streamWriter = File.CreateText(cfg_file);
			streamWriter.Close();
		}
		cfg_keys = new ArrayList();
		cfg_values = new ArrayList();
		// If opening fails the lists stay empty and the object is still usable, and a later save
		// rewrites the file from whatever keys are added.
		try
		{
			streamReader = File.OpenText(cfg_file);
		}
		catch (Exception ex)
		{
			line = ex.Message;
			text = "Unable to OPEN config file - " + name + "\r\n" + line;
			MessageBox.Show(text, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		while (!streamReader.EndOfStream)
		{
			line = streamReader.ReadLine();
			separator = new char[]
			{
			'=',
			'\u0002'
			};
			// Only the first separator splits, so a value may itself hold an equals sign.
			array = line.Split(separator, 2);
			if (array.Length == 2)
			{
				array[0] = array[0].Trim();
				array[1] = array[1].Trim();
				// Lines with an empty key or value are skipped, and a key containing "//" marks a
				// comment line.
				if (array[0] != "" && array[1] != "" && !array[0].Contains("//"))
				{
					cfg_keys.Add(array[0]);
					cfg_values.Add(array[1]);
				}
			}
		}
		if (streamReader != null)
		{
			streamReader.Close();
		}
	}

	private void DisposeManaged()
	{
		// Saving here is what persists changes, so settings written after the last explicit save
		// are kept only if Dispose runs.
		SaveToFile();
	}

	/// <summary>
	/// An unknown key is added with its default, so reading alone is enough for the key to appear
	/// in the saved file.
	/// </summary>
	public String ReadKeyStr(String key, String default_value)
	{
		String text = null;
		int idx = cfg_keys.IndexOf(key);
		if (idx != -1)
		{
			text = cfg_values[idx].ToString();
		}
		else
		{
			text = default_value;
			cfg_keys.Add(key);
			cfg_values.Add(text);
		}
		return text;
	}

	public bool ReadKeyBool(String key, bool default_value)
	{
		// Reads back the "True" or "False" that WriteKeyBool stores.
		return Convert.ToBoolean(ReadKeyStr(key, Convert.ToString(default_value)));
	}

	public int ReadKeyInt(String key, int default_value)
	{
		// The default goes through the same string path as stored values; a stored value that is
		// not an integer makes Convert.ToInt32 throw FormatException.
		return Convert.ToInt32(ReadKeyStr(key, Convert.ToString(default_value)));
	}

	public float ReadKeyFloat(String key, float default_value)
	{
		// Conversion both ways uses the current culture, so a value saved as "1,5" under one
		// culture may not parse under another.
		return Convert.ToSingle(ReadKeyStr(key, Convert.ToString(default_value)));
	}

	public String[] ReadTextLines(String text_block_name)
	{
		// Text blocks are stored as "<name> - <block>.txt" in the config folder, and null is
		// returned when Utils_File.File_Text_ReadAll yields null.
		ArrayList lines = Utils_File.File_Text_ReadAll(cfg_path + "\\" + name + " - " + text_block_name + ".txt");
		if (lines == null)
		{
			return null;
		}
		return (String[])lines.ToArray(typeof(String));
	}

	public void WriteKeyStr(String key, String value)
	{
		// A null value is stored as an empty string, which the constructor skips on the next load,
		// so such a key does not survive a save and reload.
		if (value == null)
		{
			value = "";
		}
		int idx = cfg_keys.IndexOf(key);
		if (idx != -1)
		{
			// A changed value is removed and re-added, which moves the key to the end of the list
			// and so to the end of the saved file; an unchanged value keeps its place.
			if (cfg_values[idx] == null)
			{
				cfg_keys.RemoveAt(idx);
				cfg_values.RemoveAt(idx);
				cfg_keys.Add(key);
				cfg_values.Add(value);
			}
			else
			{
				if (cfg_values[idx].ToString() != value)
				{
					cfg_keys.RemoveAt(idx);
					cfg_values.RemoveAt(idx);
					cfg_keys.Add(key);
					cfg_values.Add(value);
				}
			}
		}
		else
		{
			cfg_keys.Add(key);
			cfg_values.Add(value);
		}
	}

	public void WriteKeyInt(String key, int value)
	{
		WriteKeyStr(key, Convert.ToString(value));
	}

	public void WriteKeyBool(String key, bool value)
	{
		WriteKeyStr(key, Convert.ToString(value));
	}

	public void WriteKeyFloat(String key, float value)
	{
		WriteKeyStr(key, Convert.ToString(value));
	}

	public void WriteKeysForm(Form form)
	{
		// The form is first passed to utils.AutoScale_Form_Undo, and only then are its location
		// and size read.
		utils.AutoScale_Form_Undo(form);
		cfg_form_location = form.Location;
		WriteKeyInt("Form_location.X", cfg_form_location.X);
		WriteKeyInt("Form_location.Y", cfg_form_location.Y);
		cfg_form_size = form.Size;
		Size maximumSize = form.MaximumSize;
		// A zero maximum dimension means no limit; otherwise the stored size is clamped, e.g. a
		// width of 1200 with MaximumSize.Width 1000 is saved as 1000.
		if (maximumSize.Width != 0 && cfg_form_size.Width > maximumSize.Width)
		{
			cfg_form_size.Width = maximumSize.Width;
		}
		if (maximumSize.Height != 0 && cfg_form_size.Height > maximumSize.Height)
		{
			cfg_form_size.Height = maximumSize.Height;
		}
		WriteKeyInt("Form_size.Width", cfg_form_size.Width);
		WriteKeyInt("Form_size.Height", cfg_form_size.Height);
	}

	public void WriteTextLines(String text_block_name, String[] lines)
	{
		String path_and_filename = cfg_path + "\\" + name + " - " + text_block_name;
		StreamWriter streamWriter = utils.File_Text_CreateStreamWriter(path_and_filename, "txt", false);
		utils.File_Text_StreamWriter_AddLines(streamWriter, lines);
		streamWriter.Close();
	}

	public Size ReadKeysFormSize(Size min)
	{
		// The minimum doubles as the default: with min 300x300 and a stored width of 250, the
		// width is raised to 300.
		cfg_form_size.Width = ReadKeyInt("Form_size.Width", min.Width);
		cfg_form_size.Height = ReadKeyInt("Form_size.Height", min.Height);
		if (cfg_form_size.Width < min.Width)
		{
			cfg_form_size.Width = min.Width;
		}
		if (cfg_form_size.Height < min.Height)
		{
			cfg_form_size.Height = min.Height;
		}
		return cfg_form_size;
	}

	public Point ReadKeysFormLocation(Point defaults)
	{
		cfg_form_location.X = ReadKeyInt("Form_location.X", defaults.X);
		cfg_form_location.Y = ReadKeyInt("Form_location.Y", defaults.Y);
		return cfg_form_location;
	}

	public void ReadKeysForm(Form form)
	{
		// Defaults are 300x300 at (0,0) when no keys are stored; only the width is further raised
		// to the form's MinimumSize, and only when that width is nonzero.
		cfg_form_size = ReadKeysFormSize(new Size(300, 300));
		cfg_form_location = ReadKeysFormLocation(new Point(0, 0));
		Size minimumSize = form.MinimumSize;
		if (minimumSize.Width != 0)
		{
			if (cfg_form_size.Width < minimumSize.Width)
			{
				cfg_form_size.Width = minimumSize.Width;
			}
		}
		// Manual start position makes Windows Forms honour the assigned Location, which
		// utils.Form_EnsureLocationIsOnScreen then checks before the size is applied.
		form.StartPosition = FormStartPosition.Manual;
		form.Location = cfg_form_location;
		utils.Form_EnsureLocationIsOnScreen(form);
		form.Size = cfg_form_size;
	}

	public void RemoveAllKeysContaining(String key)
	{
		int idx = 0;
		bool removed_any = false;
		String text = null;
		// Removing at idx shifts the next key into idx, which the loop then steps past, so the
		// pass repeats until a full pass removes nothing.
		do
		{
			removed_any = false;
			for (idx = 0; idx < cfg_keys.Count; idx++)
			{
				text = Convert.ToString(cfg_keys[idx]);
				// Any key containing the text as a substring is removed, so "Form" also removes
				// "Form_location.X".
				if (text.Contains(key))
				{
					cfg_keys.RemoveAt(idx);
					cfg_values.RemoveAt(idx);
					removed_any = true;
				}
			}
		}
		while (removed_any);
	}

	public void SaveToFile()
	{
		int idx = 0;
		StreamWriter streamWriter = null;
		String text = null;
		if (!Directory.Exists(cfg_path))
		{
			Directory.CreateDirectory(cfg_path);
		}
		// The old file is deleted and rewritten in list order, one key=value line per entry.
		if (File.Exists(cfg_file))
		{
			File.Delete(cfg_file);
		}
		try
		{
			streamWriter = File.CreateText(cfg_file);
		}
		catch (Exception ex)
		{
			text = "Unable to CREATE config file - " + name + "\r\n" + ex.Message;
			MessageBox.Show(text, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		while (idx < cfg_keys.Count)
		{
			text = cfg_keys[idx].ToString() + "=" + cfg_values[idx].ToString();
			streamWriter.WriteLine(text);
			idx++;
		}
		streamWriter.Close();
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
