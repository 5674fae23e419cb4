/*
 * Groups general helpers in one partial, disposable class: number, byte and string conversions,
 * bit-field packing, checksums, text files split into "[SECTION-name]" blocks, process launching,
 * key filters, colours and form font scaling. Most methods are independent and keep no state. The
 * exceptions are the rule table that the constructor fills for FlashMagic_Run and the per-timer
 * start times. File_Text_SectionRead is the base of the register map loader, which reads the bit
 * description section before it resolves each register row against it. Process_Run is the single
 * launch path for the flash programmer and the silent registry import, and FlashMagic_Run reads
 * the programmer's output file afterwards to decide success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using System.Diagnostics;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Reflection;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.IO;
using System.Net.Http;

/// <summary>
/// Summary description for Utils.
/// </summary>
public partial class Utils : IDisposable
{
    //<end_Utils>
    //<begin_file_utils>
    public void Dispose()
    {
        // Nothing is released here because Dispose(bool) is empty. Suppressing finalization keeps
        // the standard pattern, so a derived class that adds a finalizer does not have it run
        // after an explicit Dispose.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Override point for derived classes. disposing is true when the call comes from Dispose()
    /// rather than from a finalizer.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
    }
	//<end_file_utils>
	//<begin_utils_crc16>
    Crc16_Lookup crc16_lookup;
	//<end_utils_crc16>
	//<beign_utils_time_elapsed>
	ValueType[] time_elapsed_start = new ValueType[10];  //time_elapsed Enum Class
    /// <summary>
    /// Both arrays are indexed by (int)TimerID and have ten slots; Time_Elapsed_Start ignores ids
    /// of 10 or more. The start array holds boxed DateTime values.
    /// </summary>
    int[] time_elapsed_seconds = new int[10];//time_elapsed Enum Class
	//<end_utils_time_elapsed>
    //<begin_utils_datasheets>
	//Note: These tools use the "Datasheets (User Defined Enum Classes)"

    FlashMagic_Rules[] flash_magic_rules;
    ArrayList datasheet_lookup_rules;
    TabControl datasheets_tabControl;
    private static readonly HttpClient http_client;

    /// <summary>
    /// Builds the table that FlashMagic_Run searches by name. The texts "com_number" and
    /// "hexfile_path_and_filename" are literal placeholders that FlashMagic_Run later replaces with
    /// the port number and the hex file path, so a new rule must spell them exactly the same way.
    /// </summary>
    void FlashMagic_Rules_Define()
    {
        FlashMagic_Rules[] new_rules;
        //Add new Rules Here  Such as: FlashMagic_Rules(name, timeout, hardware, com, device, erase, hexfile, verify)
        new_rules = new FlashMagic_Rules[]
        {
            new FlashMagic_Rules("PF1_BOOTLOADER", "TIMEOUTS(4,20)", "HARDWARE(BOOTEXEC, 300, 300)", "COM(com_number, 115200)", "DEVICE(LPC1768, 12000000,0)", "ERASE(DEVICE, PROTECTISP)", "HEXFILE(\"" + "hexfile_path_and_filename" + "\", NOCHECKSUMS, NOFILL, PROTECTISP)", "VERIFY(\"" + "hexfile_path_and_filename" + "\", NOCHECKSUMS)"),
        };
        // Replaces the whole table, so calling this again discards any rules set before.
        this.flash_magic_rules = new_rules;
    }
    //<end_utils_datasheets>

    private bool Font_IsDifferent(Font font1, Font font2)
    {
        // A null font counts as "not different", so callers such as AutoScale_Form leave that
        // control unscaled instead of dereferencing null.
        if (font1 == null || font2 == null) return (false);

        // Fonts match only when family name, size and style all match; Bold, Italic and Underline
        // are already part of Style and repeat that check.
        if (font1.FontFamily.ToString() != font2.FontFamily.ToString() || font1.Size != font2.Size || font1.Style != font2.Style
            || font1.Bold != font2.Bold || font1.Italic != font2.Italic || font1.Underline != font2.Underline)
        {
            return (true);
        }
        return (false);
    }

    /// <summary>
    /// Depth-first walk that appends into the caller's list, with each parent added before its
    /// children. A null type collects every control.
    /// </summary>
    private void Controls_FindOfType(Type type, Control.ControlCollection form_controls, List<Control> controls_found)
    {
        foreach (Control control in form_controls)
        {
            // GetType() == type is an exact match, so controls derived from the requested type are
            // not collected.
            if (control.GetType() == type || type == null) controls_found.Add(control);
            // Recursing into child collections reaches controls inside panels, group boxes and tab
            // pages, not only the form's direct children.
            if (control.HasChildren == true) Controls_FindOfType(type, control.Controls, controls_found);
        }
    }

    /// <summary>
    /// Returns a new Font scaled by the factor, or null for a null font. The original font is left
    /// as it is.
    /// </summary>
    private Font AutoScale_Font(Font font, float autoscale_factor)
    {
        float new_size;

        if (font == null) return (null);

        // Example: size 12 with factor 1.25 gives 15.
        new_size = (float)((double)font.Size * (double)autoscale_factor);
        // The new font keeps the source font's unit, so Size is read in that unit.
        return (new Font(font.Name, new_size, font.Style, font.Unit));
    }

    private int AutoScale_TableRowHeight(int row_height, float autoscale_factor)
    {
        // Truncates toward zero: 20 * 1.25 gives 25, and 21 * 1.25 = 26.25 gives 26.
        return ((int)((float)row_height * autoscale_factor));
    }


    /// <summary>
    /// The rule table must exist before FlashMagic_Run is called, so it is filled here.
    /// </summary>
    public Utils()
    {
		// Execute any constructor code here
        FlashMagic_Rules_Define();
    }





    //--------------------------
    //String_Convert_Functions
    //--------------------------

    public static byte[] Convert_SysStr_ucArray(string str)
    {
        // Copies each UTF-16 char into one byte by a plain cast, so only the low 8 bits survive.
        // An empty string gives an empty array and null gives null.
        int i;
        byte[] b = null;
        int str_length;

        if (str == null) return (null);

        i = 0;
        str_length = str.Length;
        b = new byte[str_length];

        while (i < str_length)
        {
            // The cast keeps the low byte: 'A' (0x0041) stays 0x41, and a char such as 0x0141 also
            // becomes 0x41.
            b[i] = (byte)str[i];
            i = i + 1;
        }
        return (b);
    }

    /// <summary>
    /// Unlike Convert_SysStr_ucArray, this goes through ASCIIEncoding, which replaces every char
    /// above 0x7F with '?' (0x3F) instead of truncating it.
    /// </summary>
    public byte[] Convert_SysStr_ByteStream(string str)
    {
        byte[] byte_array;
        System.Text.ASCIIEncoding asciiEncoding = null;

        byte_array = null;

        if (str == null)
        {
            return (null);
        }

        asciiEncoding = new System.Text.ASCIIEncoding();
        byte_array = asciiEncoding.GetBytes(str);
        return (byte_array);
    }

    public unsafe sbyte* Convert_SysStr_ConstCharStr(string str)
    {
        sbyte* c;

        //Returns a const char* (sbyte*)  requires  "System.Runtime.InteropServices"
        //The caller frees it with Marshal.FreeHGlobal once done with it.

        if (str == null) return (null);

        unsafe
        {
            c = null;

            IntPtr ptr = Marshal.StringToHGlobalAnsi(str);

            try
            {
                c = (sbyte*)ptr.ToPointer();
            }
            catch
            {
                // Free the unmanaged memory when no pointer is handed back.
                Marshal.FreeHGlobal(ptr);
                throw;
            }
        }
        return (c);
    }

    public static string Convert_ucArray_SysStr(byte[] uc_array, int idx, int length)
    {
        byte[] byte_array = null;

        // The buffer is allocated before the checks, so a negative length throws here even when
        // the input is null.
        byte_array = new byte[length];

        // Returns "" when fewer than length bytes remain after idx, e.g. an array of 10 bytes with
        // idx 8 and length 4.
        if (uc_array == null || (uc_array.Length - idx < length)) return("");

        // Copies the slice to a zero-based buffer so that the single-argument overload can decode
        // it with its own null-stop rule.
        Array.Copy(uc_array, idx, byte_array, 0, length);

        return (Convert_ucArray_SysStr(byte_array));
    }

    public static string Convert_ucArray_SysStr(byte[] uc_array)
    {
        int i;
        System.Text.StringBuilder builder = null;

        // A null or empty array gives "".
        if (uc_array == null || uc_array.Length == 0) return ("");

        builder = null;
        builder = new System.Text.StringBuilder(uc_array.Length);

        i = 0;
        while (i < uc_array.Length)
        {
            // Each byte becomes the char with the same code, so bytes 0x80 to 0xFF map to U+0080
            // to U+00FF and are not decoded as any multi-byte encoding.
            builder.Append((char)uc_array[i++]);
            // The test runs after the append, so copying stops after the first zero byte, and any
            // bytes behind it are ignored.
            if (uc_array[i - 1] == 0) break;
        }
        return (builder.ToString());
    }
    /// <summary>
    /// Expands each ushort into two bytes, high byte first (big-endian), so the output is always
    /// twice as long as src. Example: { 0x1234 } gives { 0x12, 0x34 }.
    /// </summary>
    public byte[] Convert_usArray_To_ucArray(ushort[] src)
    {
        int i;
        byte[] dest = null;

        i = 0;

        dest = new byte[src.Length * 2];

        for (i = 0; i < src.Length; i = i + 1)
        {
            dest[i * 2] = (byte)(src[i] >> 8);
            dest[i * 2 + 1] = (byte)(src[i]);
        }
        return (dest);
    }
    /// <summary>
    /// Each short gives two chars through Convert_Int16_To_CharEncodedString, high byte first.
    /// Example: { 0x4142, 0x4344 } gives "ABCD". Null input gives "".
    /// </summary>
    public string Convert_Int16ArrayPackedChars_To_SysStr(short[] src)
    {
        string dest = null;

        if (src == null) return ("");

        dest = "";
        foreach (short c in src)
        {
            // String concatenation in a loop builds a new string for each element; this is fine
            // for the short register-sized arrays it is given.
            dest = dest + Convert_Int16_To_CharEncodedString(c);
        }
        return (dest);
    }

    /// <summary>
    /// Null obj returns default_string, which may itself be null. A non-null obj whose ToString()
    /// is empty also falls back to default_string when one is given.
    /// </summary>
    public string Convert_Object_To_String(Object obj, string default_string)
    {
        string return_str = null;

        return_str = "";

        if (obj != null)
        {
            return_str = obj.ToString();
            if (return_str.Length == 0 && default_string != null) return_str = default_string;
        }
        else
            return_str = default_string;

        return (return_str);
    }

    //--------------------------
    //Int_To_Binary_Conversions
    //--------------------------

    public string Convert_Int32_To_BinaryString(int value, int start_bit, int bit_qty)
    {
        // Builds all 32 bits MSB first, then cuts out bit_qty characters that start at bit
        // start_bit and run toward bit 0.
        string b_str = null;
        uint u_value = 0;

        b_str = "";
        // The mask starts at bit 31 and shifts right until it becomes zero, so exactly 32
        // characters are produced.
        u_value = ((uint)0x80000000); //start at 1

        for (; u_value != 0; u_value >>= 1)
        {
            if ((value & u_value) != 0) b_str = b_str + "1";
            else b_str = b_str + "0";
        }
        // Bit 31 sits at string index 0, so bit start_bit sits at index 31 - start_bit. Example:
        // value 5, start_bit 3, bit_qty 4 reads index 28 for 4 characters and gives "0101".
        // Substring throws if the range leaves the 32 characters.
        return (b_str.Substring((31 - start_bit), bit_qty));
    }

    public string Convert_Int32_To_NibbleSpacedBinaryString(int value, int bit_qty)
    {
        // Produces the lowest bit_qty bits with a space after every four, counting from the left.
        // Example: 0xA5 with bit_qty 8 gives "1010 0101".
        int[] spacer_positions = null;
        string nibble_spaced_bin = null;

        nibble_spaced_bin = "";
        // These are positions in the unspaced string. String_InsertCharacter only uses those
        // shorter than the string's length, so 8 bits get one space and 16 bits get three.
        spacer_positions = new int[] { 4, 8, 12, 16, 20, 24, 28 };

        // start_bit is bit_qty - 1 so that the cut always ends at bit 0.
        nibble_spaced_bin = Convert_Int32_To_BinaryString(value, (bit_qty - 1), bit_qty); //Get bin_str
        nibble_spaced_bin = String_InsertCharacter(nibble_spaced_bin, " ", spacer_positions); //Create nibble_spaced_bin);
        spacer_positions = null;

        return (nibble_spaced_bin);
    }

    /// <summary>
    /// Splits the int into four bytes, most significant first. Example: 0x01020304 gives { 0x01,
    /// 0x02, 0x03, 0x04 }.
    /// </summary>
    public byte[] Convert_Int32_To_ucArray(int value)
    {
        byte[] result = null;
        result = new byte[4];

        result[0] = (byte)(value >> 24);
        result[1] = (byte)(value >> 16);
        result[2] = (byte)(value >> 8);
        result[3] = (byte)(value >> 0);

        return (result);
    }

    /// <summary>
    /// Only the low 16 bits of value are kept, high byte first. Example: 0x12345 gives { 0x23, 0x45
    /// }.
    /// </summary>
    public byte[] Convert_Int16_To_ucArray(int value)
    {
        byte[] result = null;
        result = new byte[2];

        result[0] = (byte)(value >> 8);
        result[1] = (byte)(value >> 0);

        return (result);
    }

    /// <summary>
    /// Turns the two bytes of a 16-bit value into two chars with the same codes. Example: 0x4142
    /// gives "AB". A zero byte becomes '\0' and stays in the result.
    /// </summary>
    public string Convert_Int16_To_CharEncodedString(int value)
    {
        string result = null;
        byte[] temp = null;

        result = "";
        temp = Convert_Int16_To_ucArray(value);

        result = result + System.Convert.ToString(System.Convert.ToChar(temp[0])); //Add temp char
        result = result + System.Convert.ToString(System.Convert.ToChar(temp[1])); //Add temp char

        return (result);
    }

    /// <summary>
    /// Returns one "0" or "1" string per bit, starting at bit start_bit and moving down toward bit
    /// 0. Example: value 6, start_bit 2, bit_qty 3 gives "1", "1", "0".
    /// </summary>
    public string[] Convert_Int32_To_BitStrArray(int value, int start_bit, int bit_qty)
    {
        int i;
        string[] bit_str_array = null;

        bit_str_array = new string[bit_qty];

        i = 0;
        // bit_qty and start_bit are counted down inside the loop. If start_bit drops below zero,
        // C# masks the shift count to 5 bits, so the test wraps around to the high bits.
        while (bit_qty-- > 0)
        {
            if ((value & ((int)0x1 << start_bit)) != 0) bit_str_array[i] = "1";
            else bit_str_array[i] = "0";

            i = i + 1;
            start_bit = start_bit - 1;
        }
        return (bit_str_array);
    }

    public string Convert_Bit_To_Label(int value, int bit_pos, string zero, string one)
    {
        // bit_pos is zero-based from the least significant bit. Example: value 4 with bit_pos 2
        // returns one.
        if ((value & (0x1 << bit_pos)) != 0) return (one);
        else return (zero);
    }

    /// <summary>
    /// Same test as Convert_Bit_To_Label, returning a bool instead of a label.
    /// </summary>
    public bool Convert_Bit_To_Bool(int value, int bit_pos)
    {
        if ((value & (0x1 << bit_pos)) != 0) return true;
        else return false;
    }

    public static string Convert_Bool_To_Label(bool value, string _false, string _true)
    {
        if (value == false) return (_false);
        else return (_true);
    }

    /// <summary>
    /// Produces one display string for each ValueBits_Ctrl entry, in the same order. A null control
    /// array returns null.
    /// </summary>
    public string[] Convert_ValueBits_ToStrings(int value, ValueBits_Ctrl[] valuebits_ctrl) //Bits_To_UserStrings()
    {
        int i;
        string[] disp_line_label = null;
        int t1, t2, t3;

        if (valuebits_ctrl == null) return (null);

        i = 0;
        t1 = 0;
        t2 = 0;
        t3 = 0;

        disp_line_label = new string[valuebits_ctrl.Length];

        for (i = 0; i < valuebits_ctrl.Length; i = i + 1)
        {
            //1. Mask bits
            // The field is bit_qty bits from start_bit upward, so it is shifted down by start_bit.
            t1 = (value >> valuebits_ctrl[i].start_bit);
            // Builds a mask of bit_qty low bits by summing 1 << t2 for t2 from bit_qty - 1 down to
            // 0. Example: bit_qty 3 gives 0b111.
            t2 = valuebits_ctrl[i].bit_qty;
            t3 = 0;
            while (t2-- > 0)
            {
                t3 = t3 + (0x1 << t2); //mask shift
            }
            // The shifted value is cut down to the width of the field.
            t1 = t1 & t3;

            //Generate Text
            switch (valuebits_ctrl[i].bits_disp_format)
            {
                case Bits_Disp_Format.no_YES:
                    if (t1 == 0) disp_line_label[i] = "no";
                    else disp_line_label[i] = "YES";
                    break;
                case Bits_Disp_Format.zero_one:
                    if (t1 == 0) disp_line_label[i] = "0";
                    else disp_line_label[i] = "1";
                    break;
                case Bits_Disp_Format.off_ON:
                    if (t1 == 0) disp_line_label[i] = "off";
                    else disp_line_label[i] = "ON";
                    break;
                case Bits_Disp_Format.sw_symbol01:
                    if (t1 == 0) disp_line_label[i] = "o/ o";
                    else disp_line_label[i] = "o--o";
                    break;
                case Bits_Disp_Format.hex07FFF:
                    string hex_string;
                    // "{0,0:X}" prints upper-case hex with no padding, so 255 gives "FF" and 5
                    // gives "5".
                    hex_string = String.Format("{0,0:X}", t1); //convert to hex. remove leading 0's
                    disp_line_label[i] = hex_string;
                    break;
            }
        }
        return (disp_line_label);
    }

    //--------------------------
    //Byte_Array_Conversions
    //--------------------------

    public static int Convert_ucArray_To_Int16BE(byte[] uc_array, int idx)
    {
        //Unsigned Big Endian
        return (Convert_ucArray_To_Int(uc_array, idx, 2, SIGNED.NO, Endian.BIG));
    }

    /// <summary>
    /// Reads length bytes (1 to 4) from idx as one integer in the given byte order. SIGNED.YES
    /// extends the sign from the top bit of the bytes read. Example: { 0xFF, 0xFE } big-endian
    /// gives 0xFFFE unsigned and -2 signed. A null array or a range past its end gives 0.
    /// </summary>
    public static int Convert_ucArray_To_Int(byte[] uc_array, int idx, int length, SIGNED signed, Endian endian)
    {
        int i;
        int result = 0;

        if (uc_array == null || length < 1 || length > 4 || (idx + length) > uc_array.Length) return (0);

        for (i = 0; i < length; i = i + 1)
        {
            if (endian == Endian.BIG) result = (result << 8) | uc_array[idx + i];
            else result = (result << 8) | uc_array[idx + length - 1 - i];
        }
        if (signed == SIGNED.YES && length < 4 && (result & (0x80 << ((length - 1) * 8))) != 0)
        {
            result = result - (0x1 << (length * 8));
        }
        return (result);
    }

    //--------------------------
    //String_Handling
    //--------------------------

    public bool String_IsTerminalAsciiOnly(string str)
    {
        // Returns true only when every char lies between 0x20 and 0x7D inclusive. An empty string
        // returns true and null returns false.
        int i;

        if (str == null) return (false);

        i = 0;
        while (i < str.Length)
        {
            // Control chars below 0x20 and anything above 0x7D fail the test.
            if ((str[i] < (char)0x20) || (str[i] > (char)0x7D)) return (false);
            i = i + 1;
        }
        return true;
    }

    /// <summary>
    /// Keeps only chars from 0x20 to 0x7E inclusive and drops the rest. Null gives "".
    /// </summary>
    public string String_StripNonAscii(string str)
    {
        int i;
        string str_new = null;

        if (str == null) return ("");

        i = 0;

        str_new = "";

        for (i = 0; i < str.Length; i = i + 1)
        {
            // Appending char by char builds a new string each time, which is only practical for
            // short inputs.
            if (str[i] >= 0x20 && str[i] <= 0x7E) str_new = str_new + str[i];
        }
        return (str_new);
    }

    /// <summary>
    /// Maps a few ASCII control codes to their standard short names, and returns "" for any other
    /// char.
    /// </summary>
    public static string Ascii_ControlChar_To_Name(char w_char)
    {
        switch (w_char)
        {
            case (char)0x01: return ("SOH");
            case (char)0x02: return ("STX");
            case (char)0x03: return ("ETX");
            case (char)0x04: return ("EOT");
            case (char)0x06: return ("ACK");
            case (char)0x0A: return ("LF");
            case (char)0x0D: return ("CR");
            case (char)0x15: return ("NAK");
        }
        return ("");
    }
    /// <summary>
    /// True for the printable ASCII range 32 (space) to 126 ('~').
    /// </summary>
    public static bool Ascii_IsCharPrintable(char w_char)
    {
        if (w_char >= 32 && w_char <= 126) return true;
        else return false;
    }

    /// <summary>
    /// Returns a new array the same length as strs. Each element first loses the given trim chars
    /// and then surrounding whitespace. A null array or null trim set returns null.
    /// </summary>
    public string[] String_ArrayTrim(String[] strs, char[] trim_chars)
    {
        string str = null;
        int iter = 0;
        string[] new_strs = null;

        if (strs == null || trim_chars == null) return (null);

        str = "";
        iter = 0;
        new_strs = new string[strs.Length];

        while (iter < strs.Length)
        {
            // Convert.ToString turns a null element into "", so null entries come out as empty
            // strings.
            str = Convert.ToString(strs.GetValue(iter));
            // Trim(trim_chars) and the following Trim() are separate passes, so "  [x]  " with '['
            // and ']' still trims the outer spaces in the second pass.
            str = str.Trim(trim_chars);
            str = str.Trim();
            new_strs.SetValue(str, iter);
            iter = iter + 1;
        }
        return (new_strs);
    }

    /// <summary>
    /// Despite the name, the result keeps only the items that do not contain sub_str. It returns
    /// null instead of an empty array when nothing is kept, or when either argument is null.
    /// </summary>
    public string[] String_Array_RemoveItemsWithSubString(string[] strs, string sub_str, bool ignore_case)
    {
        int i = 0;
        string[] strs_new = null;
        bool exclude_item;

        if (strs == null || sub_str == null) return (null);

        i = 0;
        exclude_item = false;

        strs_new = new string[0];

        if (strs != null)
        {
            for (i = 0; i < strs.Length; i = i + 1)
            {
                exclude_item = false;

                if (ignore_case == true)
                {
                    // IndexOf returns -1 when sub_str is absent, which marks the item to be kept.
                    if (strs[i].IndexOf(sub_str, StringComparison.OrdinalIgnoreCase) == -1) exclude_item = true;
                }
                else
                {
                    if (strs[i].IndexOf(sub_str) == -1) exclude_item = true;
                }

                if (exclude_item == true)
                {
                    // The array grows by one for each kept item, which reallocates each time; this
                    // suits short lists.
                    Array.Resize(ref strs_new, (strs_new.Length + 1));
                    strs_new[(strs_new.Length - 1)] = strs[i];
                }
            }
        }

        // Callers must check for null, because an all-filtered list is not returned as an empty
        // array.
        if (strs_new.Length == 0) return (null);
        else return (strs_new);
    }
    /// <summary>
    /// Parses each string with Convert.ToInt32, which throws FormatException on text that is not a
    /// number. Null input gives null.
    /// </summary>
    public int[] String_Array_ConvertTo_Int_Array(string[] strs)
    {
        int i = 0;
        int[] ints = null;

        if (strs == null) return (null);

        ints = new int[strs.Length];

        for (i = 0; i < ints.Length; i = i + 1)
        {
            ints[i] = Convert.ToInt32(strs[i]);
        }
        return (ints);
    }

    /// <summary>
    /// Reads number_of_chars pairs of hex digits starting at start_location and turns each pair
    /// into one char. Example: "4142" with start 0 and 2 chars gives "AB".
    /// </summary>
    public string String_ConvertHexAsciiToAscii(string hex_ascii_string, int start_location, int number_of_chars)
    {
        int i;
        string hex_str = null;
        string ascii_str = null;
        int value;
        byte data;

        if (hex_ascii_string == null) return ("");

        ascii_str = "";
        // Substring throws if the string is shorter than start_location + number_of_chars * 2.
        hex_str = hex_ascii_string.Substring(start_location, number_of_chars * 2);

        for (i = 0; i < number_of_chars; i = i + 1)
        {
            // Each pair is parsed in base 16 and then cut to one byte.
            value = Convert.ToInt32(hex_str.Substring(i * 2, 2), 16);
            data = (byte)value;
            ascii_str = ascii_str + System.Convert.ToString(System.Convert.ToChar(data));
        }
        return (ascii_str);
    }

    /// <summary>
    /// Inserts chr before each listed position of the original string. A position counts only when
    /// it is below the original length. Any null argument returns "".
    /// </summary>
    public string String_InsertCharacter(string str, string chr, int[] positions)
    {
        int i, str_stripped_length;
        string str_big;

        if (str == null || chr == null || positions == null) return ("");

        str_big = str;
        // The length is taken before any insertion, so positions are always judged against the
        // unspaced string.
        str_stripped_length = str_big.Length;

        for (i = 0; i < positions.Length; i = i + 1)
        {
            if (positions[i] < str_stripped_length)
            {
                // Adding i moves each later position right by the number of single-char inserts
                // already made. Example: "10100101" with positions 4 and 8 inserts only at 4 (8 is
                // not below 8) and gives "1010 0101". This offset assumes chr is one char long and
                // positions are given in ascending order.
                str = str.Insert((positions[i] + i), chr);
            }
        }

        return (str);
    }

    /// <summary>
    /// Returns the zero-based index of the first char for which Char.IsLetter is true, or -1 for
    /// null or for a string with no letters.
    /// </summary>
    public static int String_FindFirstLetter(string str)
    {
        int i = 0;

        if (str == null) return (-1);

        i = 0;
        foreach (char c in str)
        {
            if (Char.IsLetter(c) == true) return (i);
            i = i + 1;
        }
        return (-1);
    }
   
    /// <summary>
    /// Splits on commas and parses each part. Example: "1,2,3" gives { 1, 2, 3 }. An empty part
    /// such as the one after a trailing comma makes Convert.ToInt32 throw.
    /// </summary>
    public int[] StringTo_IntArray(string str)
    {
        int i = 0;
        string[] split_string = null;
        int[] int_array = null;
        char[] comma = { ',' };

        if (str == null) return (null);

        split_string = null;
        int_array = null;
        split_string = str.Split(comma);
        int_array = new int[split_string.Length];

        for (i = 0; i < split_string.Length; i = i + 1)
        {
            int_array[i] = Convert.ToInt32(split_string[i]);
        }
        return (int_array);
    }

    /// <summary>
    /// Same as StringTo_IntArray but parses ushort. A value outside 0 to 65535 throws
    /// OverflowException.
    /// </summary>
    public ushort[] StringTo_Int16Array(string str)
    {
        int i = 0;
        string[] split_string = null;
        ushort[] int_16_array = null;
        char[] comma = { ',' };

        if (str == null) return (null);

        split_string = null;
        int_16_array = null;
        split_string = str.Split(comma);
        int_16_array = new ushort[split_string.Length];

        for (i = 0; i < split_string.Length; i = i + 1)
        {
            int_16_array[i] = Convert.ToUInt16(split_string[i]);
        }
        return (int_16_array);
    }

    /// <summary>
    /// Splits text into lines and passes them to the array overload. Null text or font gives 0.
    /// </summary>
    public int String_CalcTextBoxHeightOccupied(int textbox_width, string line, Font font)
    {
        //Do command with string input
        string[] lines = null;

        if (line == null || font == null) return (0);
		
        lines = null;
        // CRLF is folded to CR first so that Windows line ends split once, not into a CR piece and
        // an empty LF piece.
        line = line.Replace("\r\n", "\r");
        lines = line.Split(new char[]{'\r'});

        int last_i = 0;
        last_i = lines.Length - 1;
        // A trailing line break leaves an empty last element; it is dropped so it does not count
        // as an extra blank line. For "" the only element is removed and the height becomes 0.
        if (lines[last_i] == "") Array.Resize(ref lines, last_i);
        int height = String_CalcTextBoxHeightOccupied(textbox_width, lines, font);

        return height;
    }

    /// <summary>
    /// Estimates the pixel height of word-wrapped text: the number of visual lines times one line
    /// height.
    /// </summary>
    public int String_CalcTextBoxHeightOccupied(int textbox_width, string[] lines, Font font)
    {
        int line_height = 0;
        int i = 0;
        string line = null;
        int total_lines = 0;
        float divide_res = 0;
        SizeF measure_res = new SizeF();

        if (lines == null || font == null) return (0);
		
        line_height = 0;
        divide_res = 0.0f;
		measure_res = new SizeF();

        foreach (string chunk in lines) //For each line in string array .. Word-wrap calc
        {
            line = chunk;
            // Each non-empty line counts as ceiling(measured width / box width) visual lines.
            // Example: width 250 in a box 100 wide counts 3.
            if (line.Length > 0)
            {
                measure_res = Utils_Graphics.String_MeasureSize(line, font);
                divide_res = (measure_res.Width / (float)textbox_width);
                line_height = line_height + ((int)Math.Ceiling(divide_res)); //round up wrap calc
            }
            else
            {
                // A blank line still takes one visual line.
                line_height = line_height + 1; // Add 1 for blank lines
            }
        }
        // The line height comes from the last non-empty line measured. If every line is blank,
        // measure_res stays empty and the result is 0.
        int results = (int)Math.Ceiling(((float)line_height * measure_res.Height));

        return results;
    }

    /// <summary>
    /// Splits on the separators, discarding empty pieces, then cleans each piece and keeps it only
    /// if it is non-empty after trimming. Returns null when nothing survives or when an argument is
    /// null.
    /// </summary>
    public string[] String_Split_andWashAscii(string str, char[] seperators)
    {
        string[] strs;
        int i;
        string[] strs_washed = null;

        if (str == null || seperators == null) return (null);

        strs_washed = null;
        strs = null;
        strs = str.Split(seperators, StringSplitOptions.RemoveEmptyEntries);

        if (strs != null)
        {
            for (i = 0; i < strs.Length; i = i + 1)
            {
                // Form feed, LF, CR and tab are removed outright, not replaced.
                strs[i] = Regex.Replace(strs[i], @"[\u000C\n\r\t]+", "");
                // Every other run of chars outside the printable range space to '~' becomes a
                // single '?'.
                strs[i] = Regex.Replace(strs[i], @"[^ -~]+", "?");
                strs[i] = strs[i].Trim();

                // Pieces that are empty after cleaning are dropped, so fields made only of
                // whitespace do not count toward the returned length.
                if (strs[i].Length > 0)
                {
                    if (strs_washed != null) Array.Resize(ref strs_washed, (strs_washed.Length + 1));
                    else Array.Resize(ref strs_washed, 1);

                    strs_washed[(strs_washed.Length - 1)] = strs[i];
                }
            }
        }
        return (strs_washed);
    }

    /// <summary>
    /// Cuts str into pieces of chars_per_line chars, with the remainder as the last piece. Example:
    /// "abcdefg" with 3 gives "abc", "def", "g". Null gives null.
    /// </summary>
    public ArrayList String_Split_Into_Lines(string str, int chars_per_line)
    {
        ArrayList lines = null;
        string chunk = null;
        string terminal = null;
        int i = 0;

        if (str == null) return (null);

        lines = new ArrayList();
        chunk = null;
        terminal = null;
        i = 0;
        do
        {
            // A full chunk is taken while at least chars_per_line chars remain from position i.
            if (str.Length >= (i + chars_per_line))
            {
                chunk = str.Substring(i, chars_per_line);
                lines.Add(chunk);
                i = i + chars_per_line;
            }
            else
            {
                terminal = str.Substring(i, (str.Length - i));
                if (terminal.Length > 0) lines.Add(terminal);
                // chars_per_line is reused as the loop's stop flag. With an initial value of 0 the
                // first pass adds one empty string and the loop ends.
                chars_per_line = 0;
            }
        } while (chars_per_line != 0);

        return lines;
    }
    //<end_file_String_Functions>
    public int[] Int_AddToArrayIfMissing(int[] int_array, int new_int)
    {
        // Returns the same array when new_int is already present, otherwise a new array one longer
        // with new_int at the end. Callers must use the returned reference. Null gives null.
        bool unique;
        int i;

        if (int_array == null) return (null);

        i = 0;
        unique = true;

        for (i = 0; i < int_array.Length; i = i + 1)
        {
            if (int_array[i] == new_int) unique = false;
        }

        if (unique == true)
        {
            // Array.Resize allocates a new array, so the caller's original array is not changed.
            Array.Resize(ref int_array, (int_array.Length + 1));
            int_array[int_array.Length - 1] = new_int;
        }
        return (int_array);
    }

    /// <summary>
    /// Returns 0 when no range matches or when the set is null.
    /// </summary>
    public int Int_FindWithinRanges(int value, int[] int_range_sets)
    {
        int i = 0;

        if (int_range_sets == null) return (0);

        for (i = 0; i < (int_range_sets.Length / 2); i = i + 1)
        {
            // For i from 0 to Length/2 - 1, value is checked against the pair int_range_sets[2i]
            // and int_range_sets[2i + 1] inclusive, and the first hit returns i + 1.
            if (value >= int_range_sets[2 * i] && value <= int_range_sets[(2 * i + 1)]) return (i + 1);
        }
        return (0);
    }

    /// <summary>
    /// Turns a run of array elements into bit flags: each element above zero sets one bit. Both the
    /// array walk and the bit walk may run up or down. Example: { 1, 0, 1 } with array 0 to 2 and
    /// bits 0 to 2 gives 0b101 = 5.
    /// </summary>
    public ushort IntArray_To_Int16BitFlags(int[] int_array, int array_start_idx, int array_end_idx, int bits_start_idx, int bits_end_idx)
    {
        int idx;
        int bits_idx;
        int length;
        ushort results = 0;
        bool bits_direction_is_forward;
        bool array_direction_is_forward;

        // Empty or null input, or a bit index above 15, returns 0. The array bounds test allows an
        // index equal to Length, which reading that element would reject with an exception.
        if (int_array == null || int_array.Length == 0 || array_start_idx > (int_array.Length) ||
            array_end_idx > int_array.Length || bits_start_idx > 15 || bits_end_idx > 15)
        {
            return (0);
        }
        if (array_start_idx < array_end_idx) array_direction_is_forward = true;
        else array_direction_is_forward = false;

        if (bits_start_idx < bits_end_idx) bits_direction_is_forward = true;
        else bits_direction_is_forward = false;

        idx = array_start_idx;
        bits_idx = bits_start_idx;
        // The number of elements visited is |start - end| + 1. The bit index moves once per
        // element whatever the bit range says, so the bit range should span the same count.
        length = Math.Abs(array_start_idx - array_end_idx) + 1;

        do
        {
            // Zero and negative elements leave their bit clear.
            if (int_array[idx] > 0) results = (ushort)(results | (1 << bits_idx));
            if (array_direction_is_forward == true) idx = idx + 1;
            else idx = idx - 1;
            if (bits_direction_is_forward == true) bits_idx = bits_idx + 1;
            else bits_idx = bits_idx - 1;
        } while (--length > 0);

        return (results);
    }

    /// <summary>
    /// Reverses the byte order of a 32-bit value. Example: 0x12345678 gives 0x78563412.
    /// </summary>
    public int Int32_EndianSwap(int value)
    {
        int result;

        // The shifts of a signed int are arithmetic, so each byte is masked after shifting to drop
        // sign-extended bits.
        result = ((value >> 24) & 0x000000ff) | ((value << 8) & 0x00ff0000) | ((value >> 8) & 0x0000ff00) | ((value << 24) & unchecked((int)0xff000000));

        return (result);
    }

    /// <summary>
    /// Extracts the field selected by a contiguous mask and right-aligns it. Example: 0xABCD with
    /// mask 0x0F00 gives 0xB.
    /// </summary>
    public static ushort Int16_BitRange_Unpack(ushort value, ushort unpack_mask)
    {
        int i = 0;

        // Masking first clears every bit outside the field before the shift.
        value = (ushort)(value & unpack_mask);

        // Finds the lowest set bit of the mask, which is the shift distance. A zero mask leaves i
        // at 16 and the result is 0.
        for (i = 0; i <= 15; i = i + 1)
        {
            if ((((0x1 << i) & unpack_mask) != 0)) break;
        }
        value = (ushort)(value >> i);

        return (value);
    }

    /// <summary>
    /// Extracts bits msb_idx down to lsb_idx and right-aligns them. Example: 0xABCD with 11 and 8
    /// gives 0xB. Indices above 15, or lsb above msb, return 0.
    /// </summary>
    public static ushort Int16_BitRange_Unpack(ushort value, int msb_idx, int lsb_idx)
    {
        if (msb_idx > 15 || lsb_idx > 15 || lsb_idx > msb_idx) return (0);

        value = (ushort)(value >> lsb_idx);
        // (1 << width) - 1 builds the field mask. Example: width 4 gives 0xF.
        value = (ushort)(value & (((0x1) << ((msb_idx - lsb_idx) + 1)) - 1));

        return (value);
    }

    /// <summary>
    /// Writes src_value into the masked field of dest_value and keeps the other bits. Example: src
    /// 0x5, dest 0xFFFF, mask 0x00F0 gives 0xFF5F.
    /// </summary>
    public static ushort Int16_BitRange_Pack(ushort src_value, ushort dest_value, ushort pack_mask)
    {
        int i = 0;

        for (i = 0; i <= 15; i = i + 1)
        {
            if ((((0x1 << i) & pack_mask) != 0)) break;
        }
        // Clears the field first so that old bits cannot survive the OR below.
        dest_value = (ushort)(dest_value & ~pack_mask);
        src_value = (ushort)(src_value << i);
        // Masking after the shift cuts off source bits wider than the field.
        src_value = (ushort)(src_value & pack_mask);
        dest_value = (ushort)(dest_value | src_value);

        return (dest_value);
    }

    /// <summary>
    /// Like the mask overload, but the field is given as bit indices. An invalid range returns
    /// dest_value unchanged rather than 0.
    /// </summary>
    public static ushort Int16_BitRange_Pack(ushort src_value, ushort dest_value, int msb_idx, int lsb_idx)
    {
        if (msb_idx > 15 || lsb_idx > 15 || lsb_idx > msb_idx) return (dest_value);

        // The field mask shifted to lsb_idx is inverted to clear the destination field. Example:
        // bits 7 to 4 clear with ~0x00F0.
        dest_value = (ushort)(dest_value & ~(((((0x1) << ((msb_idx - lsb_idx) + 1)) - 1) << lsb_idx)));
        src_value = (ushort)(src_value & (((0x1) << ((msb_idx - lsb_idx) + 1)) - 1));
        src_value = (ushort)(src_value << lsb_idx);
        dest_value = (ushort)(dest_value | src_value);

        return (dest_value);
    }

    public uint Int32_Pack(ushort msw, ushort lsw)
    {
        // Joins two 16-bit words with msw as the high half. Example: 0x1234 and 0x5678 give
        // 0x12345678.
        return ((uint)((msw << 16) + lsw));
    }

    /// <summary>
    /// True when length elements match from each start index. False for null arrays or for a range
    /// past either end. A length of 0 compares nothing and returns true.
    /// </summary>
    public bool Compare_ucArrays(byte[] uc_array1, int idx1, byte[] uc_array2, int idx2, int length)
    {
        if (uc_array1 == null || uc_array2 == null) return (false);
        // The range check runs before the loop, so the loop never reads past an array end.
        if ((idx1 + length) > uc_array1.Length || (idx2 + length) > uc_array2.Length) return (false);

        while (length-- > 0)
        {
            if (uc_array1[idx1] != uc_array2[idx2]) return (false);
            idx2 = idx2 + 1;
            idx1 = idx1 + 1;
        }
        return (true);
    }

    /// <summary>
    /// Same rules as Compare_ucArrays for ushort arrays.
    /// </summary>
    public bool Compare_usArrays(ushort[] us_array1, int idx1, ushort[] us_array2, int idx2, int length)
    {
        if (us_array1 == null || us_array2 == null) return (false);
        if ((idx1 + length) > us_array1.Length || (idx2 + length) > us_array2.Length) return (false);

        while (length-- > 0)
        {
            if (us_array1[idx1] != us_array2[idx2]) return (false);
            idx2 = idx2 + 1;
            idx1 = idx1 + 1;
        }
        return (true);
    }

    /// <summary>
    /// Checks text lines of an Intel HEX file: every line except the last must be a record of the
    /// given type with a valid checksum, and the last line must be one of two fixed end records.
    /// records and record_size of 0 turn off the count and length checks.
    /// </summary>
    public bool IntelHexFile_Verify(string[] intel_hex_file_data, int record_type, int records, int record_size)
    {
        string str = null;
        string str_generate = null;
        int i, checksum, sub_checksum, z;
        string err_string, temp_str;
        temp_str = null;
        err_string = null;

        if (intel_hex_file_data == null) return (false);

        str = "";
        str_generate = "";
        temp_str = "";
        i = 0;
        z = 0;
        err_string = "";

        // The count includes the end record, so records data lines need records + 1 lines in
        // total.
        if (records != 0)
        {
            if (intel_hex_file_data.Length != (records + 1)) //+1 for last line of hex file
            {
                err_string = "Total records should be = " + records + "\r\n" + "Records in file = " + intel_hex_file_data.Length;
                return (false);
            }
        }

        // The last line is left out here and checked separately as the end-of-file record.
        for (i = 0; i < (intel_hex_file_data.Length - 1); i = i + 1) //Skip last line of HexFile
        {
            str = intel_hex_file_data[i];

            if (str[0] != ':') //Verify ':' at start
            {
                return (false);
            }

            if (record_size != 0)
            {
                // 11 chars of overhead: ':' (1), byte count (2), address (4), record type (2) and
                // checksum (2). Example: record_size 16 needs 43 chars.
                if (str.Length != ((record_size * 2) + 11)) //Record data + 11 Overhead = total length
                {
                    return (false);
                }
            }
            // The byte count field at chars 1 and 2 must equal record_size in two upper-case hex
            // digits.
            str_generate = String.Format("{0:X2}", record_size);
            if (record_size != 0 &&  String.Compare(str_generate, 0, str, 1, 2) != 0) //1+2
            {
                return (false);
            }

            // The record type field at chars 7 and 8 must match, e.g. 00 for a data record.
            str_generate = String.Format("{0:X2}", record_type);
            if (String.Compare(str_generate, 0, str, 7, 2) != 0) //7+2
            {
                return (false);
            }

            //--Calc Checksum  ':'+(01_02)+(03_04_05_06)+(07_08)+(0N_0N+1)+(checksum_0N+2_0N+3)
            checksum = 0;

            // Adds every byte from the count field to the last data byte, stopping before the two
            // checksum chars.
            for (z = 0; z < (str.Length - 3); z = z + 2)
            {
                temp_str = str.Substring(z + 1, 2);
                checksum = checksum + Convert.ToInt32(temp_str, 16);
            }

            // The checksum is the two's complement of the byte sum. Formatting a negative int in
            // hex gives eight digits, and the last two are the wanted byte. Example: sum 0x42
            // gives -0x42 = FFFFFFBE, so the expected checksum is "BE".
            checksum = checksum * -1;

            str_generate = String.Format("{0:X2}", checksum); //convert to Hex string
            str_generate = str_generate.Substring(str_generate.Length - 2, 2); // Truncate

            if (String.Compare(str_generate, 0, str, (str.Length - 2), 2) != 0) //Coupmpare checksum string to OrigChecksum
            {
                err_string = "IntelHexFile_Verify - Error";
                err_string = "Checksum failure at line " + (i + 1);
                return (false);
            }
        }

        // The final line must exactly equal one of the two end records, with no spaces or trailing
        // chars.
        str = intel_hex_file_data[(intel_hex_file_data.Length - 1)]; //Last line verify

        if ((String.Compare(str, ":00000001FF") != 0) && (String.Compare(str, ":008000017F") != 0))
        {
            err_string = "IntelHexFile_Verify - Error";
            return (false); //Does not equal either 16bit or 32bit file.
        }

        return (true);
    }

    //--------------------------
    //File-System_Functions
    //--------------------------

	//......................................................
    //Utils_Proc
    //......................................................
    //........................
    //Process_Run_Write
    //........................

    //Takes parameters as 1 command line string: (Used for command line access from another program)
    public static bool Process_Run(string path_and_filename_and_arguments, ProcessWaitForExit process_wait_for_exit, ProcessCreateWindow process_create_window, ProcessUseShell process_use_shell, ProcessElevateToAdmin process_elevate_to_admin)
    {
        // Splits one command line into program path and arguments, then passes them to the
        // two-part overload.
        int i = 0;
        string[] results = null;
        string path_and_filename, arguments;
        path_and_filename = null;
        arguments = null;
        path_and_filename = "";
        arguments = "";
        // The split point is a dot, any three printable ASCII chars and a space, i.e. an extension
        // followed by a space. A path that contains an earlier match would be split there instead.
        Regex regex = new Regex(@"(\.[\u0020-\u007E]{3}\u0020)");
        // The pattern has a capture group, so Regex.Split also returns the matched separator as
        // its own element. Example: "C:\t\a.exe -x 1" gives "C:\t\a", ".exe " and "-x 1".
        results = regex.Split(path_and_filename_and_arguments);

        if (results != null && results.Length > 0)
        {
            for (i = 0; i < results.Length; i = i + 1)
            {
                switch (i)
                {
                    case 0: path_and_filename = path_and_filename + results[i]; break;
                    // The captured extension, with its trailing space, is appended back onto the
                    // path.
                    case 1: path_and_filename = path_and_filename + results[i]; break; //Add '.xxx'
                    case 2:
                    // Every element after the extension is joined, unchanged, into the argument
                    // string. With no match the whole input becomes the path and the arguments
                    // stay empty.
                    default: arguments = arguments + results[i]; break;
                }
            }
        }
        else return (false);

        return (Process_Run(path_and_filename, arguments, process_wait_for_exit, process_create_window, process_use_shell, process_elevate_to_admin));
    }

    /// <summary>
    /// Convenience overload for callers that do not need the Process object.
    /// </summary>
    public static bool Process_Run(string path_and_filename, string arguments, ProcessWaitForExit process_wait_for_exit, ProcessCreateWindow process_create_window, ProcessUseShell process_use_shell, ProcessElevateToAdmin process_elevate_to_admin)
    {
        bool result;
        Process pro = null;
        result = Process_Run(path_and_filename, arguments, process_wait_for_exit, process_create_window, process_use_shell, process_elevate_to_admin, ref pro);
        return (result);
    }

    //Returns a process from the process: Then uses pro.ExitCode to see status.
    public static bool Process_Run(string path_and_filename, string arguments, ProcessWaitForExit process_wait_for_exit, ProcessCreateWindow process_create_window, ProcessUseShell process_use_shell, ProcessElevateToAdmin process_elevate_to_admin, ref Process ret_process)
    {
        // Launches a program with the chosen wait, window, shell and elevation options. It returns
        // false when the file check fails or the launch throws Win32Exception, and true otherwise;
        // the return value does not reflect the program's exit code.
        string message;
        Win32Exception ex;
        Process pro = null;
        ProcessStartInfo pro_start = null;
        StreamReader us_error_out = null;

        pro = new Process();
        // ret_process is set before any check, so the caller gets a Process object even when false
        // is returned.
        ret_process = pro;

        // Utils_File.Filename_Exists decides whether the launch is tried at all.
        if (Utils_File.Filename_Exists(path_and_filename) == false) return (false);

        pro_start = new ProcessStartInfo(path_and_filename, arguments);
        if (process_elevate_to_admin == ProcessElevateToAdmin.YES) pro_start.Verb = "runas"; //This is required to get EXE to verify "administrator" privilages required.

        // Any value other than NO counts as using the shell. Elevation needs the shell too, as
        // the "runas" verb is only honoured by a shell launch.
        if (process_use_shell != ProcessUseShell.NO || process_elevate_to_admin == ProcessElevateToAdmin.YES)
        {
            pro_start.UseShellExecute = true; //Start the process using Shell was "UseShell" sinse the file extension is associated with a PROGRAM
            pro_start.RedirectStandardError = false;

        }
        else
        {
            pro_start.UseShellExecute = false; //When UseShell=false, this causes flashing DOS window
            // Redirecting standard error requires UseShellExecute to be false, so it is only
            // turned on in this branch.
            pro_start.RedirectStandardError = true;
        }
        // CreateNoWindow is set only when the window option is NO.
        if (process_create_window == ProcessCreateWindow.NO) pro_start.CreateNoWindow = true;

        pro.StartInfo = pro_start;

        try //catch invalid path
        {
            // Start throws Win32Exception when the file cannot be run; the catch below turns that
            // into a message box and a false result.
            pro.Start();
            if (pro_start.RedirectStandardError == true) us_error_out = pro.StandardError; //This works with UseShell == ProcessUseShell.NO

            // Without a wait the method returns right after the launch and the process keeps
            // running.
            if (process_wait_for_exit == ProcessWaitForExit.YES)
            {
                if (pro != null)
                {
                    if (pro.HasExited == false)
                    {
                        // Blocks the calling thread, for example the UI thread, until the program
                        // exits. Redirected error output is read meanwhile, so a child that
                        // writes much of it never waits on a full pipe.
                        if (us_error_out != null) us_error_out.ReadToEnd();
                        pro.WaitForExit();
                        pro.Close();
                    }
                    using (pro)
                    {
                    }
                }
                using (us_error_out)
                {
                }
            }
        }
        catch (Win32Exception er)
        {
            // Only Win32Exception is caught. Other exceptions from Start, such as
            // InvalidOperationException, go to the caller.
            ex = er;
            string caption = "! Process launch Error !";
            message = ex.Message + "\r\n\r\n" + path_and_filename;
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return (false);
        }
        return (true);
    }


    /// <summary>
    /// Opens the default mail handler through a mailto: URI built from the recipient, subject and
    /// body parts. It returns false only when the shell launch throws Win32Exception.
    /// </summary>
    public bool Process_Run_Email(string recipient, string subject, string[] body)
    {
        int i = 0;
        string arguments = null;
        ProcessStartInfo pro_start = null;
        Process pro = null;
        Win32Exception ex = null;
        string message = null;
        string str = null;

        pro = null;
        pro_start = null;
        arguments = null;

        arguments = "";

        if (body != null)
        {
            // i counts parts from 1 so that the separator is written before the second and later
            // parts, never before the first.
            i = 1;

            foreach (string str_part in body)
            {
                str = str_part;
                if (i >= 2)
                {
                    // The separator is the literal text "\r\n" with the quotes and backslashes
                    // included, not real line break characters.
                    arguments = arguments + "\"\\r\\n\""; //Tools uses backwards slash(Microsoft regex)
                }
                arguments = arguments + Uri.EscapeDataString(str);
                i = i + 1;
            }
        }
        else arguments = "";

        pro = new Process();
        // Recipient, subject and body are joined into the URI; the subject and body parts are URI
        // encoded, so an "&", "#" or "?" in them stays text.
        pro_start = new ProcessStartInfo("mailto:" + recipient + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + arguments); //add body text
        pro_start.UseShellExecute = true; //Start the process using Shell was "UseShell" sinse the file extension is associated with a PROGRAM
        pro_start.RedirectStandardError = false;

        pro.StartInfo = pro_start;

        try //catch invalid path
        {
            // UseShellExecute is required so that Windows resolves the mailto: scheme to the
            // registered mail program.
            pro.Start();

            using (pro)
            {
            }

        }
        catch (Win32Exception er)
        {
            ex = er;
            message = "! Process launch Error !";
            MessageBox.Show(ex.Message, message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return (false);
        }
        return (true);
    }

    public bool InstallRegistryFile(string[] registry_file_data)
    {
        // Writes the lines to a fixed .reg file in a fixed folder on drive C, imports it with
        // regedit's silent /s switch and waits for it to finish, then deletes the whole folder
        // recursively whatever the import did. The returned value is the one Process_Run gave.
        bool result = true;

        if (registry_file_data == null) return (false);

        //1. Create temp directory
        if (Directory.Exists("C:\\zUtilsTempDir") == false) Directory.CreateDirectory("C:\\zUtilsTempDir");

        //2. Write rgistry file
        File.WriteAllLines("C:\\zUtilsTempDir\\ztempreg.reg", registry_file_data);

        //3. Execute registry with wait until finished
        result = Process_Run(@"regedit", @"/s C:\zUtilsTempDir\ztempreg.reg", ProcessWaitForExit.YES, ProcessCreateWindow.NO, ProcessUseShell.NO, ProcessElevateToAdmin.YES);

        //4. Remvoe temp registry file and directory
        if (Directory.Exists("C:\\zUtilsTempDir") == true) Directory.Delete("C:\\zUtilsTempDir", true);

        return (result);
    }
    //----------------
    //Utils_File_Text
    //----------------

    public StreamWriter File_Text_CreateStreamWriter(string path_and_filename, string extension, bool append)
    {
        // Path.GetFileName goes into the local named path and the directory into filename. They
        // are passed in that order, so the directory reaches the overload's path parameter and the
        // file name its filename parameter.
        string path = Path.GetFileName(path_and_filename);
        string filename = Path.GetDirectoryName(path_and_filename);
        return (File_Text_CreateStreamWriter(filename, path, extension, append));
    }

    /// <summary>
    /// Opens a text writer for path\filename.extension, creating the folder if needed. On failure
    /// it shows an error box and returns null, so callers must check the result.
    /// </summary>
    public StreamWriter File_Text_CreateStreamWriter(string path, string filename, string extension, bool append)
    {
        string fullname = null;
        StreamWriter fileWriter = null;
        Exception ex = null;

        fullname = "";
        fileWriter = null;

        // The extension is applied before the cleaning below, so it is never altered by it.
        filename = Path.ChangeExtension(filename, extension);
        // Each run of the chars * / : < > ? | and double quote, together with any spaces around
        // it, becomes one "_". Example: "run 1: 2" becomes "run 1_2". Backslash is not in the set.
        filename = Regex.Replace(filename, @" *[\*/:<>?|" + '\x22' + "]+ *", "_"); //remove illegal characters

        // A trailing backslash is ensured so that plain concatenation gives a valid full name.
        if (!path.EndsWith("\\")) path = path + "\\";
        if (!Directory.Exists(path)) Directory.CreateDirectory(path);

        fullname = path + filename;

        try
        {
            // append true adds to an existing file; false truncates it or creates it.
            fileWriter = new StreamWriter(fullname, append);
        }
        catch (Exception e)
        {
            // Any open failure, such as the file being locked by another running instance, ends
            // here.
            ex = e;
            MessageBox.Show("Unable to OPEN / CREATE file to WRITE - " + fullname + "\r\n\r\n" + ex.Message + "\r\n\r\n(This could be caused if you try to run multiple copies of iTools)", "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        return (fileWriter);
    }

    //Overly simplified proc flow:
    //1. Find a "[SECTION-
    //2. Store the complete line or record found, verify this matches the section name
    //3. Then search until next  "[SECTION-" is found or EOF
    //4. As the section is read automatically trim out comments "//", very handy for Tool load files
    //5. Added "include_blank_lines" for the case of a tool load file containing a header requireing blance lines such as the "tag" lists

    public StreamWriter File_Text_StreamWriter_AddSection(StreamWriter stream, string section_name)
    {
        // Writes the header "[SECTION-name]" in the form that File_Text_SectionExists and
        // File_Text_SectionRead search for.
        const string close_tag = @"]";
        const string open_tag = "[SECTION-";

        if (stream == null || section_name == null) return (null);

        // The name is written as given; File_Text_SectionRead later finds it by the header ending
        // in name + "]".
        string write_out = open_tag + section_name + close_tag;
        stream.WriteLine(write_out);
        stream.Flush();

        return stream;
    }

    /// <summary>
    /// Returns null for a null stream or a null line, which breaks call chains built on the
    /// returned stream. Each call flushes so the line reaches the file at once.
    /// </summary>
    public StreamWriter File_Text_StreamWriter_AddLine(StreamWriter stream, string line)
    {
        if (stream == null || line == null) return (null);

        if (line != null) stream.WriteLine(line);
        else stream.WriteLine("");

        stream.Flush();

        return stream;
    }

    public StreamWriter File_Text_StreamWriter_AddLines(StreamWriter stream, ArrayList lines)
    {
        // A null element is written as an empty line. A null list returns null without writing
        // anything.
        if (stream == null || lines == null) return (null);

        if (lines != null)
        {
            foreach (string str in lines)
            {
                if (str != null) stream.WriteLine(str);
                else stream.WriteLine("");
            }
        }
        stream.Flush();

        return stream;
    }
    /// <summary>
    /// Array form of the ArrayList overload, with the same null rules and one flush at the end.
    /// </summary>
    public StreamWriter File_Text_StreamWriter_AddLines(StreamWriter stream, string[] lines)
    {
        int i = 0;

        if (stream == null || lines == null) return (null);

        if (lines != null)
        {
            for (i = 0; i < lines.Length; i = i + 1)
            {
                if (lines[i] != null) stream.WriteLine(lines[i]);
                else stream.WriteLine("");
            }
        }
        stream.Flush();

        return stream;
    }
    public StreamWriter File_Text_StreamWriter_AddByteArray_As_ASCII(StreamWriter stream, string str)
    {
        // The string is first encoded through Convert_SysStr_ByteStream, so chars above 0x7F
        // arrive as '?'. A null string gives a null array and therefore a null return.
        return (File_Text_StreamWriter_AddByteArray_As_ASCII(stream, Convert_SysStr_ByteStream(str)));
    }
    /// <summary>
    /// Writes bytes as readable text: bytes 32 to 125 as themselves, LF and CR as the two-char
    /// texts \n and \r, and every other byte as \xHH. Example: 0x00 becomes "\x00" and 0x7E becomes
    /// "\x7E".
    /// </summary>
    public StreamWriter File_Text_StreamWriter_AddByteArray_As_ASCII(StreamWriter stream, byte[] byte_array) //add a byte-array into the stream as ASCII
    {
        string ascii_str;
        byte data;
        int i;
        byte[] array;

        if (stream == null || byte_array == null) return (null);

        ascii_str = "";

        array = byte_array;

        for (i = 0; i < array.Length; i = i + 1)
        {
            data = array[i];
            // The range stops at 125, so bytes 126 and 127 are written in \x form.
            if ((data >= 32) && (data <= 125))
            {
                ascii_str = System.Convert.ToString(System.Convert.ToChar(data));
            }
            else
            {
                switch (data)
                {
                    case (int)'\n':
                        ascii_str = @"\n";
                        break;
                    case (int)'\r':
                        ascii_str = @"\r";
                        break;
                    default:
                        // Two upper-case hex digits are always written, e.g. 0x0A would appear as
                        // "\n" while 0x09 appears as "\x09".
                        ascii_str = String.Format(@"\x{0:X2}", data);
                        break;
                }
            }
            stream.Write(ascii_str);
        }
        stream.Flush();

        return stream;
    }

    public static byte[] File_Binary_ReadAll(string path_and_filename)
    {
        return (File.ReadAllBytes(path_and_filename));
    }

    /// <summary>
    /// Opens a text reader for path\filename. On failure it shows an error box and returns null,
    /// as the writer does.
    /// </summary>
    public StreamReader File_Text_CreateStreamReader(string path, string filename)
    {
        StreamReader fileReader = null;

        if (!path.EndsWith("\\")) path = path + "\\";

        try
        {
            fileReader = new StreamReader(path + filename);
        }
        catch (Exception e)
        {
            MessageBox.Show("Unable to OPEN file to READ - " + path + filename + "\r\n\r\n" + e.Message, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        return (fileReader);
    }

    /// <summary>
    /// Same name swap as the writer overload: the directory is passed first and the file name
    /// second to the two-argument File_Text_CreateStreamReader.
    /// </summary>
    public StreamReader File_Text_CreateStreamReader(string path_and_filename)
    {
        string path = Path.GetFileName(path_and_filename);
        string filename = Path.GetDirectoryName(path_and_filename);
        return (File_Text_CreateStreamReader(filename, path));
    }

    /// <summary>
    /// Reports whether a header "[SECTION-name]" appears anywhere in the file, by scanning from the
    /// top.
    /// </summary>
    public bool File_Text_SectionExists(StreamReader stream, string section_name)
    {
        const string close_tag = @"\]";
        const string open_tag = @"\[SECTION-";
        string str_found = null;

        // The stream's position after the call is wherever the scan stopped, not restored.
        if (stream == null || section_name == null) return (false);

        str_found = "";

        // Buffered data must be discarded before seeking the base stream; otherwise ReadLine would
        // return chars left over from the old position. The stream must be seekable.
        stream.DiscardBufferedData();
        stream.BaseStream.Seek(0, SeekOrigin.Begin);

        do
        {
            str_found = stream.ReadLine();
            if (str_found != null)
            {
                // section_name is placed inside a regular expression without escaping, so chars
                // such as '.', '(' or '+' in the name act as pattern syntax.
                str_found = Regex.Match(str_found, (open_tag + section_name + close_tag)).Value; //Find sub-string. Returns "" if not found
                if (str_found != "") return true;
            }
        } while (str_found != null);

        return (false);
    }

    /// <summary>
    /// Returns the cleaned lines of the first section whose header ends with the given name,
    /// stopping at the next header or the end of file. A missing section gives an empty list, not
    /// null.
    /// </summary>
    public ArrayList File_Text_SectionRead(StreamReader stream, string section_name, bool include_blank_lines)
    {
        const bool REGEX_MATCH_SUCCESS = true;
        string str_found = null;
        Match match;
        match = null;
        ArrayList list = null;
        bool in_block_comment;

        if (stream == null || section_name == null) return (null);

        str_found = "";
        list = new ArrayList();
        string match_str;
		bool access_granted;
        in_block_comment = false;

        // Every call rewinds, so sections can be read in any order and any number of times from
        // one reader.
        stream.DiscardBufferedData();
        stream.BaseStream.Seek(0, SeekOrigin.Begin);

        access_granted = false;

        // The search reads line by line until a header matches or ReadLine returns null at the end
        // of file.
        do //First find Entire file space delimmed section header
        {
            str_found = stream.ReadLine();
            if (str_found != null)
            {
                // The greedy ".+" runs to the last ']' on the line, so trailing text after an
                // extra ']' becomes part of the header.
                str_found = Regex.Match(str_found, @"\[SECTION-.+\]").Value; //Find sub-string. Returns "" if not found
                // The test is a suffix match: a search for "VERSION" also accepts "[SECTION-OLD
                // VERSION]", and the first matching header in the file wins.
                if (str_found.Contains("[SECTION-") && str_found.EndsWith(section_name + "]"))
                {
                    access_granted = true;
                    break;
                }
            }
        } while (str_found != null);

        if (access_granted == true)
        {
            list.Clear();

            // str_found still holds the matched header here, so the loop starts reading the body
            // line by line.
            while (str_found != null)
            {
                str_found = stream.ReadLine();
                // A body ends at the next line that starts with "[SECTION-"; a header that is
                // indented does not end it.
                if (str_found == null || str_found.StartsWith(@"[SECTION-")) break;

                // Removes every char outside the printable range space to '~', including tabs.
                str_found = Regex.Replace(str_found, @"[^\u0020-\u007E]", ""); //Remove utf-8
                // Runs of two or more spaces shrink to one: "a  b" becomes "a b".
                str_found = Regex.Replace(str_found, @"[ ]{2,100}", " "); //Remove double spaces

                str_found = str_found.Trim();

				//Control-Quotes Escape char
				const string escape = @"(?:(?<!\S)//|//(?!\S))";
				Regex double_slash_whitespace = new Regex(escape);
				
				match = double_slash_whitespace.Match(str_found);
				
				if (match.Success == REGEX_MATCH_SUCCESS && match.Index != -1)
				{
					// Everything from the comment marker onward is removed.
					str_found = str_found.Remove(match.Index);
				}
				
				// match_str is the line without commas, so a line made only of commas, such as an
				// empty CSV row, counts as blank.
				match_str = str_found.Replace(",", "");  //Remove all ',' for the file header comment test
                str_found = str_found.Trim();

                if (String.Compare(str_found, @"/*") == 0) in_block_comment = true;
				
                if (in_block_comment == false)
                {
                    if (str_found != "" || include_blank_lines == true)
                    {
                        if (!str_found.StartsWith(@"//")) //Remove comments
                        {
                            // With include_blank_lines false, empty lines and comma-only lines are
                            // skipped; with it true they are kept as they are.
                            if (match_str != "" || include_blank_lines  == true) list.Add(str_found);
                        }
                    }
                }

                if (String.Compare(str_found, @"*/") == 0) in_block_comment = false;
            }
        }
        // The reader is left positioned after the last line read. The caller still owns the stream
        // and must close it.
        return (list);
    }
    /// <summary>
    /// Default form that skips blank and comma-only lines.
    /// </summary>
    public ArrayList File_Text_SectionRead(StreamReader stream, string section_name)
    {
        return (File_Text_SectionRead(stream, section_name, false));
    }
    //--------------------------
    //File_Name_Functions
    public string Filename_Generate(string header, string user_comment, string footer)
    {
        // Joins header, time stamp, user comment, a space and footer. Any null argument returns
        // "".
        string result = null;
        if (header == null || user_comment == null || footer == null) return ("");

        result = "";
        result = header;
        // The pattern uses underscores between the time parts because ':' is not allowed in
        // Windows file names.
        result = result + DateTime_GetCurrent(" yyyy-MM-dd HH_mm_ss ");
        result = result + user_comment + " ";
        result = result + footer;
        return (result);
    }
	//--------------------------
	//--------------------------

    public static DriveInfo[] Drives_GetList()
    {
        return (DriveInfo.GetDrives());
    }

    public static String Drives_GetRootDirectory_By_VolumeLabel(string volume_label)
    {
        // Returns the root name, such as "E:\", of the first ready drive whose volume label equals
        // volume_label, or null when none matches.
        int i;
        DriveInfo driveInfo = null;
        DriveInfo[] allDrives = null;

        allDrives = null;
        driveInfo = null;

        // The drive list comes from Drives_GetList.
        allDrives = Drives_GetList();

        for (i = 0; i < allDrives.Length; i = i + 1)
        {
            driveInfo = allDrives[i];

            // Drives that are not ready, such as empty card readers, are skipped, because reading
            // VolumeLabel on them throws.
            if (driveInfo.IsReady == true)
            {
                // String.Compare without options is case-sensitive, so labels must match in case
                // as well.
                if (String.Compare(driveInfo.VolumeLabel, volume_label) == 0) return (driveInfo.RootDirectory.Name);
            }
        }
        return (null);
    }
    //---------------------
    //---------------------
    //WinForm_Functions
    //---------------------
    public void Form_AutoScaleMode_ForceUpdate(Form form)
    {
        // Moves the form right by one pixel and back so that its controls are laid out and
        // repainted again.
        if (form == null) return;

        Point point = form.Location;
        point.X = point.X + 1;	//Perform 1 pixel movement to force all objects to UPDATE	
        form.Location = point;
        point.X = point.X - 1;
        form.Location = point;
    }

    /// <summary>
    /// A form whose top-left corner lies on no screen, for example one saved on a monitor that has
    /// since been unplugged, is moved to the top-left of the primary screen's working area.
    /// </summary>
    public void Form_EnsureLocationIsOnScreen(Form form)
    {
        if (form == null) return;

        foreach (Screen screen in Screen.AllScreens)
        {
            if (screen.WorkingArea.Contains(form.Location)) return;
        }
        form.Location = Screen.PrimaryScreen.WorkingArea.Location;
    }


	public int Crc16(byte[] data)
	{
		// Computes the CRC over the whole array. A null array throws on data.Length here before
		// the null check in the other overload is reached.
		return Crc16(data, data.Length);
	}
    /// <summary>
    /// Table-driven 16-bit CRC over the first length bytes, with the running value held as two
    /// bytes. A null array, a zero length, an empty array or a length beyond the array returns 0.
    /// </summary>
    public int Crc16(byte[] data, int length)
    {
        byte ind, sa, sb;
        int k, crc;

        if (data == null)
        {
            return (0);
        }

        if (length == 0 || data.Length == 0 || data.Length < length)
        {
            return 0;
        }

        crc = 0;
        k = 0;

        // Both bytes of the running value start at 0xFF.
        sa = 0xFF;
        sb = 0xFF;

        do
        {
            // Each data byte is XORed with the low byte of the running value to pick a row index
            // into the two lookup tables.
            ind = (byte)(((int)sb) ^ (data[k++]));

            sb = (byte)(sa ^ (Crc16_Lookup.Values[0, (int)ind] & 0xFF));
            sa = (byte)(Crc16_Lookup.Values[1, (int)ind] & 0xFF);
        } while (--length > 0);

        // sa is the high byte and sb the low byte of the result.
        crc = ((int)((((int)sa) << 8) + ((int)sb)));

        return ((int)crc);
    }

    /// <summary>
    /// Adds the bytes in the given range and keeps only the low 8 bits. An invalid range or a null
    /// array returns 0, the same as a range whose bytes really sum to 0.
    /// </summary>
    public byte Checksum_ByteSumModulo256(byte[] data, int start_idx, int length)
    {
        byte result;
        int temp;
        int i;

        if (data == null || (start_idx + length) > data.Length) return (0);

        result = 0;
        i = start_idx;

        while (length-- > 0)
        {
            temp = data[i++];
            // The byte cast wraps the sum: 0xF0 + 0x20 = 0x110 is stored as 0x10.
            result = (byte)(result + temp);
        }
        return (result);
    }

    public int UnsignedShort_ByteSwap(int value)
    {
        int result;

        result = value;
        // value keeps the old high byte moved down to the low position.
        value = (value / 256) & 0xFF;
        // result keeps the old low byte moved up, so 0x1234 becomes 0x3412.
        result = (result * 256) & 0xFF00;

        value = value + result;

        return (value);
    }
    //-------
    //-------

    public static List<string> DateTime_GetPast_X_Dates_AsStringList(DateTime oldest, DateTime newest, string date_format)
    {
        // Returns every day from oldest to newest inclusive as text in date_format. When oldest is
        // later than newest the list is empty.
        List<string> dates;
        DateTime current;

        dates = null;
        dates = new List<string>();
        current = oldest;

        // Times of day are kept while stepping, so a newest value earlier in the day than oldest
        // leaves out the last date.
        while (current <= newest)
        {
            dates.Add(current.ToString(date_format));
            current = current.AddDays(1);
        }
        return (dates);
    }

    /// <summary>
    /// Parses with the exact format in the invariant culture. On failure TryParseExact sets result
    /// to DateTime.MinValue, which is what the caller gets.
    /// </summary>
    public DateTime DateTime_From_String(string date_time_str, string format)
    {
        DateTime result = new DateTime();
        DateTime.TryParseExact(date_time_str, format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out result);

        return (result);
    }

    public string DateTime_GetCurrent(string format)
    {
        return (DateTime.Now.ToString(format));
    }

    //---
    public void Time_Elapsed_Start(TimerID timer_id)
    {
        // Ids beyond the ten slots are ignored without any error.
        if ((int)timer_id >= time_elapsed_seconds.Length) return;

        time_elapsed_seconds[(int)timer_id] = 0;
        // The start time is stored boxed in the ValueType array, so readers must unbox it as
        // DateTime.
        time_elapsed_start[(int)timer_id] = DateTime.Now;
    }

    //---------------------
    //FUD_Specific_Application
    //---------------------

    //--Modbus Map
    public ModbusMapInfo ModbusMapInfo_Get_All(string filename)
    {
        // Builds a ModbusMapInfo from "<program folder>\Modbus Maps\<filename>.csv", which holds
        // the sections "MODBUS MAP REGISTERS", "REGISTER BIT DESCRIPTIONS" and "VERSION". Each
        // register row gives address, names, description, description list, bit description key
        // and special data.
        string[] line_contents = null;
        int i = 0;
        ModbusMapInfo map_info;
        int array_idx;
        string[][] csv_data_array = null;
        string path;
        ArrayList array_list = null;
        path = null;
        line_contents = null;
        int temp_int;
        StreamReader stream_reader = null;

        if (filename == null) return (null);

        csv_data_array = new string[0][];
        array_list = null;
        path = "";
        line_contents = null;
        temp_int = 0;
        array_idx = 0;

        //Get csv_data_array
        stream_reader = File_Text_CreateStreamReader(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath) + "\\", @"Modbus Maps\")), filename + ".csv");
        // Each row is a plain comma split with no quote handling, so fields must not contain
        // commas.
        array_list = File_Text_SectionRead(stream_reader, "MODBUS MAP REGISTERS");

        if (array_list != null)
        {
            // One entry per register row, in file order; this count also sizes the ModbusMapInfo
            // arrays.
            Array.Resize(ref csv_data_array, array_list.Count);

            for (i = 0; i < csv_data_array.Length; i = i + 1) //Data Section
            {
                path = array_list[i].ToString();
                // The local named path holds one CSV line here, not a path.
                line_contents = path.Split(new char[] { ',' });
                csv_data_array[i] = line_contents;
            }
        }

        //Create Result class Reg info
        map_info = new ModbusMapInfo(csv_data_array.Length);

        //Create map bit dictionary
        array_list = File_Text_SectionRead(stream_reader, "REGISTER BIT DESCRIPTIONS");
        // The bit description section has to be loaded before the register loop below, because
        // each register looks up its bit names in the dictionary filled here.
        string[] bit_desc_list = null;

        if (array_list != null) //Iterate ALL lines (with or without the comma) or if Comma is in string already...
        {
            for (i = 0; i < array_list.Count; i = i + 1) //Data Section
            {
                path = array_list[i].ToString();
                // The wash step drops empty fields, so every one of the 16 bit names must be
                // non-empty or the count shifts.
                line_contents = String_Split_andWashAscii(path, new char[] { ',' });

                // A row needs a key and 16 bit names, 17 fields in all. A wrong count only shows a
                // warning and processing goes on.
                if (line_contents.Length != 17) //16 Items expected...
                {
                    MessageBox.Show("Bit description list\r\n" + line_contents[0] + "\r\n" + "Items = " + (line_contents.Length - 1) + "\r\n" + "Should be 16" + "\r\n" + "Check Your Modbus Map csv File", "Unexpected Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                bit_desc_list = new string[16];
                // Fields 1 to 16 become bit names 0 to 15; a short row leaves its last names null.
                Array.Copy(line_contents, 1, bit_desc_list, 0, Math.Min(16, line_contents.Length - 1));

                // Field 0 is the dictionary key that the bit description column of each register
                // row refers to.
                map_info.RegisterBitDictionary_Add(line_contents[0], bit_desc_list);
            }
        }

        //Critical file section.. Check for file mismatch errors....

        for (i = 0; i < csv_data_array.Length; i = i + 1) //Data Section
        {
            temp_int = 0;
            // Column 0 must be a decimal integer address, or Convert.ToInt32 throws.
            temp_int = Convert.ToInt32(csv_data_array[i][0]);
            map_info.reg_addr[i] = temp_int;

            // Column 2 lists register names separated by ';'. Entries may carry a "<type>" prefix
            // that ModbusMapInfo_Get_RegisterName picks from.
            line_contents = csv_data_array[i][2].Split(new char[] { ';' }); //register name array
            for (array_idx = 0; array_idx < line_contents.Length; array_idx = array_idx + 1)
            {
                line_contents[array_idx] = line_contents[array_idx].Trim(); //Trim out blanks
            }

            // A single empty name becomes a zero-length array, so callers see "no names" rather
            // than one blank name.
            if (line_contents.Length == 1)
            {
                if (line_contents[0] != "")
                {
                    map_info.reg_name_list[i] = line_contents;
                }
                else
                {
                    // Array.Resize on a null reference creates a new empty array.
                    Array.Resize(ref map_info.reg_name_list[i], 0);
                }
            }
            else map_info.reg_name_list[i] = line_contents;

            // Column 3 is the register's plain description.
            map_info.reg_desc[i] = csv_data_array[i][3];

            line_contents = csv_data_array[i][4].Split(new char[] { ';' }); //desc name array
            for (array_idx = 0; array_idx < line_contents.Length; array_idx = array_idx + 1)
            {
                line_contents[array_idx] = line_contents[array_idx].Trim(); //Trim out blanks
            }

            if (line_contents.Length == 1)
            {
                if (line_contents[0] != "")
                {
                    map_info.reg_desc_list[i] = line_contents;
                }
                else
                {
                    Array.Resize(ref map_info.reg_desc_list[i], 0);
                }
            }
            else map_info.reg_desc_list[i] = line_contents;

            // Column 5 is the key into the bit dictionary filled above.
            map_info.bit_desc_ref[i] = csv_data_array[i][5];
            // The list stores the dictionary's own array, so registers that share a key share one
            // array.
            map_info.reg_bit_dictionary.TryGetValue(map_info.bit_desc_ref[i], out map_info.bit_desc_list[i]); //Assign a ref to the array not copy it...
            // A key with no entry gets an empty array instead of null.
            if (map_info.bit_desc_list[i] == null) Array.Resize(ref map_info.bit_desc_list[i], 0);

            // Column 6 is stored as given, for ModbusMapInfo_Get_SpecialData1.
            map_info.special_data_1[i] = csv_data_array[i][6];
        }

        // The VERSION section must exist and have at least one line, because the first field of
        // its first line is read without a check.
        array_list = File_Text_SectionRead(stream_reader, "VERSION");
        path = array_list[0].ToString();
        line_contents = path.Split(new char[] { ',' });
        map_info.map_version = line_contents[0];

        // Closing the reader also closes the file; all sections have been read by then.
        stream_reader.Close();

        return (map_info);
    }

    public ModbusMapInfo_Item ModbusMapInfo_Get_ItemSet(ModbusMapInfo modbus_map_info, int reg_addr, string sys_type)
    {
        // Finds the first register whose address equals reg_addr and returns its name,
        // description, description list, bit names and special data for the given sys_type. An
        // unknown address or null input returns an empty ModbusMapInfo_Item.
        int i;
        ModbusMapInfo_Item map_item;
        string reg_name;
        string[] bit_desc = null;

        if (modbus_map_info == null || sys_type == null) return (new ModbusMapInfo_Item());

        bit_desc = new string[16];
        reg_name = "";

        // A linear search; addresses are not assumed to be sorted.
        for (i = 0; i < modbus_map_info.reg_addr.Length; i = i + 1)
        {
            if (reg_addr == modbus_map_info.reg_addr[i])
            {
                // Bit names are looked up by the register's key with the sys_type fallbacks of
                // ModbusMapInfo_Get_RegisterBitNames, so they may differ from bit_desc_list.
                bit_desc = ModbusMapInfo_Get_RegisterBitNames(modbus_map_info, modbus_map_info.bit_desc_ref[i], sys_type);
                reg_name = ModbusMapInfo_Get_RegisterName(modbus_map_info, reg_addr, sys_type);

                map_item = new ModbusMapInfo_Item(reg_name, modbus_map_info.reg_desc[i], modbus_map_info.reg_desc_list[i], bit_desc, modbus_map_info.special_data_1[i]);
                return map_item;
            }
        }
        // Reached when no register has this address.
        return (new ModbusMapInfo_Item());
    }

    public string ModbusMapInfo_Get_RegisterName(ModbusMapInfo modbus_map_info, int reg_addr, string sys_type)
    {
        // Picks the name entry whose "<type>" prefix matches sys_type, either in full or with its
        // "[...]" part removed. Otherwise it returns the first entry as the default.
        string[] reg_names = null;
        string reg_name = null;
        Match match = null;
        string sys_type_no_bracket = null;

        reg_names = null;
        reg_name = null;
        match = null;

        if (modbus_map_info == null || sys_type == null) return ("");

        // Example: sys_type "ABC[EU]" becomes "ABC", so an entry tagged "<ABC>" also matches.
        sys_type_no_bracket = Regex.Replace(sys_type, @"\[.+\]", ""); //Remove regions/customer region selections
        // The names are those of the register row whose address is reg_addr, as in the other
        // lookups; an address that is not in the map throws.
        reg_names = modbus_map_info.reg_name_list[Array.IndexOf(modbus_map_info.reg_addr, reg_addr)];

        foreach (String reg in reg_names)
        {
            reg_name = reg;

            // An entry such as "<ABC>Pump speed" gives type "ABC" and name "Pump speed". The
            // greedy first group runs to the last '>'.
            match = Regex.Match(reg_name, @"<(.+)>(.+)");
            if (match.Groups.Count == 3)
            {
                if (match.Groups[1].Value == sys_type || match.Groups[1].Value == sys_type_no_bracket) return match.Groups[2].Value;
            }
        }
        // The default is the first entry as stored, with any "<type>" prefix still in place.
        return (reg_names[0]); //none found just reaturn first one (default)
    }

    public string ModbusMapInfo_Get_SpecialData1(ModbusMapInfo modbus_map_info, int reg_addr)
    {
        // Returns column 6 of the first register with this address, or null when none matches or
        // the map is null.
        int i;

        if (modbus_map_info == null) return (null);

        for (i = 0; i < modbus_map_info.reg_addr.Length; i = i + 1)
        {
            if (reg_addr == modbus_map_info.reg_addr[i])
            {
                return (modbus_map_info.special_data_1[i]);
            }
        }
        return (null);
    }

    //For Other to use:
    public string[] ModbusMapInfo_Get_RegisterBitsDescriptionNames(ModbusMapInfo modbus_map_info)
    {
        // Returns every key of the bit description dictionary, for callers that list the available
        // bit sets.
        string[] bit_desc_names = null;

        if (modbus_map_info == null) return (null);

        //Get bit_descriptions names...
        bit_desc_names = new string[modbus_map_info.reg_bit_dictionary.Count];
        // Keys are copied into a new array, so changing it does not affect the dictionary.
        modbus_map_info.reg_bit_dictionary.Keys.CopyTo(bit_desc_names, 0);

        return (bit_desc_names);
    }

    public string[] ModbusMapInfo_Get_RegisterBitNames(ModbusMapInfo modbus_map_info, string register_name, string sys_type)
    {
        // Looks up the 16 bit names of a register key, most specific first: "key <sys_type>", then
        // the same with any "[...]" part removed, then the bare key. Returns null when none
        // exists.
        string[] results = null;
        string sys_register_name = null;

        results = null;

        if (modbus_map_info == null || register_name == null || sys_type == null) return (null);

        // An empty sys_type skips both tagged lookups and goes straight to the bare key.
        if (sys_type != "") //Check the system specific name first, then without the region selection
        {
            // Example: key "STATUS" with sys_type "ABC[EU]" tries "STATUS <ABC[EU]>".
            sys_register_name = register_name + " <" + sys_type + ">";
            if (modbus_map_info.reg_bit_dictionary.TryGetValue(sys_register_name, out results) == true) return (results);

            // The second try removes from the first '[' to the last ']', giving "STATUS <ABC>".
            if (modbus_map_info.reg_bit_dictionary.TryGetValue(Regex.Replace(sys_register_name, @"\[.+\]", ""), out results) == true) return (results); //Remove regions/customer region selections
        }
        // The untagged key is the fallback for every system type.
        if (modbus_map_info.reg_bit_dictionary.TryGetValue(register_name, out results) == true) return (results);

        return (null);
    }

    //
    //------------------

    public void ModbusMapInfo_Clear_BitDescLists_ForRange(ModbusMapInfo modbus_map_info, int start_reg_addr, int end_reg_addr)
    {
        // Empties the bit description list of every register whose address lies between the two
        // bounds inclusive.
        int i;

        if (modbus_map_info == null) return;

        for (i = 0; i < modbus_map_info.reg_addr.Length; i = i + 1)
        {
            if (modbus_map_info.reg_addr[i] >= start_reg_addr && modbus_map_info.reg_addr[i] <= end_reg_addr)
            {
                // Array.Resize puts a new empty array in this register's slot. The shared array in
                // the bit dictionary stays unchanged for other registers and later lookups.
                Array.Resize(ref modbus_map_info.bit_desc_list[i], 0);
            }
        }
    }


    //---------------------
    //Utils Specific Information
    //---------------------


    //---------------------
    //---------------------
    public string Username_GetCurrent()
    {
        // Returns the logon name of the user running the process.
        string result = null;

        result = "";

        result = System.Environment.UserName;
        return (result);
    }

    public string User_GetMyDocumentsPath()
    {
        // Resolved for each call from the current user's profile, so redirected Documents folders
        // are followed.
        return (System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
    }

    /// <summary>
    /// Reads this machine's user domain and computer name. Nothing here has a VPN key or the
    /// special flag to read, so they stay empty and false.
    /// </summary>
    public Sys_Info System_Information()
    {
        Sys_Info sys_info = new Sys_Info();

        sys_info.the_special = false;
        sys_info.user_domain_name = Environment.UserDomainName;
        sys_info.vpn_key = "";
        sys_info.computer_name = Environment.MachineName;
        return (sys_info);
    }

    //..........
    //! Restricted ACCESS Option
    //..........
    public bool User_IsPriledorEmployee()
    {
        // Returns true when the_special is set. Otherwise all three must hold: the domain name
        // equals a fixed text, vpn_key is "0" and the computer name starts with a fixed prefix.
        Sys_Info sys_info = null;

        sys_info = System_Information();

        // the_special overrides every other test.
        if (sys_info.the_special == true) return (true);
        if (sys_info.user_domain_name != "PRILEDOR") return (false);
        if (sys_info.vpn_key != "0") return (false);
        if (sys_info.computer_name.StartsWith("AMP-") == false) return (false);
        return (true);
    }

    //--------------------------
    //Application Info
    //-------------------------
    public int Application_InstanceNumber_ManageOnOpen()
    {
        // Counts running processes with this program's name and records the resulting number as an
        // empty marker file in a folder named after the program on drive C.
        int instance_num = 0;
        Process process_current = null;
        Process[] process_names = null;
        string tracker_path = null;
        StreamWriter instance_file = null;

        process_current = Process.GetCurrentProcess();
        // The folder is shared by all instances, so each one leaves its own marker there.
        tracker_path = "C:\\" + process_current.ProcessName + @"_Instance_Tracker\";
        process_names = Process.GetProcessesByName(process_current.ProcessName);

        instance_num = 0;

        // The count includes the current process. A lone process gets 1; otherwise the count, e.g.
        // two running processes give 2.
        if (process_names.Length == 1) instance_num = 1;
        else instance_num = process_names.Length;

        // The marker name holds the process id and instance number, e.g. "ID_1234_Instance_2.txt".
        // The writer is closed at once because only the file's existence matters; when it could
        // not be created, the error box has already been shown.
        instance_file = File_Text_CreateStreamWriter(tracker_path, "ID_" + process_current.Id + "_Instance_" + instance_num, "txt", false);
        if (instance_file != null) instance_file.Close();

        return (instance_num);
    }

    public void Application_InstanceNumber_ManageOnClose()
    {
        // When this is the last running process of its name, the tracker folder is handed to
        // Directory_RemoveRecursive.
        Process process_current = null;
        Process[] process_names = null;
        string tracker_path = null;

        process_current = Process.GetCurrentProcess();
        tracker_path = "C:\\" + process_current.ProcessName + @"_Instance_Tracker\";
        process_names = Process.GetProcessesByName(process_current.ProcessName);

        // With other instances still running, the folder and their markers are left in place.
        if (process_names.Length == 1) Directory_RemoveRecursive(tracker_path);
    }

    public void Directory_RemoveRecursive(string path)
    {
        if (Directory.Exists(path) == true) Directory.Delete(path, true);
    }

    public string Application_InstanceNumber_GetSuffix()
    {
        // Always returns an empty string.
        string result = "";

        return (result);
    }
	//....
	//....
    //=====
	//Utils Proc COM
    //=====

    //
    //Utils Functions -- Avaiable for Tools Use

    //======
    //Comports
    // Process the tools local COMPORTS
    //-----
    public static string[] Comports_GetCurrent()
    {
        // Returns the serial port names sorted by number, { "None" } when there are no ports, or
        // null when reading the list failed.
        string[] ports = null;
        string[] ports_new;
        Win32Exception ex;
        string message = null;
        ports_new = null;
        ports = null;
        ex = null;
        message = "";
        IDisposable dis = null;
        SerialPort com_port = null;

        com_port = null;

        com_port = new SerialPort();

        try //Use try to ensure safe process
        {
            // GetPortNames reads the registry's serial port list; it does not open any port.
            ports = SerialPort.GetPortNames(); //Get all portnames available  
        }
        catch (Win32Exception er)
        {
            // The failure is shown to the user and ports stays null, which is what the caller
            // receives.
            ex = er;
            message = ex.Message; //Make message string
            MessageBox.Show(message, "Unexpected Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            dis = ex as IDisposable;
            if (dis != null) dis.Dispose();
        }

        // Sorting is skipped for an empty list because Comports_Sort returns null on empty input.
        if (ports != null)
        {
            if (ports.Length > 0)
            {
                ports = Comports_Sort(ports);
            }
            else
            {
                // The placeholder entry lets a combo box show something instead of an empty list.
                ports_new = new string[] { "None" };

                ports = ports_new;
            }
        }
        return (ports);
    }

    public static string[] Comports_Sort(string[] ports)
    {
        // Sorts "COMn" names by their number, not as text, and removes duplicates. Example: {
        // "COM10", "COM3", "COM3" } gives { "COM3", "COM10" }. Null or empty input returns null.
        int array_len = 0;
        int i = 0;
        string str = null;
        int[] ports_int = null;
        ArrayList sortedList = null;

        // A null return here is why Comports_GetCurrent checks for an empty list before calling.
        if (ports == null || ports.Length == 0) return (null);

        ports_int = new int[ports.Length];

        //Create Int array
        for (array_len = 0; array_len < ports_int.Length; array_len = array_len + 1)
        {
            // Every name must be "COM" followed by a decimal number, or Convert.ToInt32 throws
            // FormatException.
            ports_int[array_len] = Convert.ToInt32(ports[array_len].ToString().Replace("COM", "")); //Strip COM off, turn to int
        }
        // Sorting the numbers is what puts COM3 before COM10, where a text sort would not.
        Array.Sort(ports_int);
        sortedList = new ArrayList(ports_int);

        // Duplicate removal is left to ArrayList_RemoveDuplicates, on the already sorted list.
        sortedList = ArrayList_RemoveDuplicates(sortedList);
        Array.Resize(ref ports_int, 0);
        ports_int = (int[])sortedList.ToArray(typeof(int));

        // When no duplicates were removed the size is unchanged and Array.Resize keeps the
        // caller's array, so the names are rewritten in place in that array.
        Array.Resize(ref ports, ports_int.Length); // Match this size to it

        for (i = 0; i < ports_int.Length; i = i + 1)
        {
            str = "COM" + ports_int[i]; //Name change
            ports[i] = str; //Replace
        }
        return (ports);
    }

    /// <summary>
    /// A new list holding each item once, where it first appears.
    /// </summary>
    public static ArrayList ArrayList_RemoveDuplicates(ArrayList list)
    {
        ArrayList unique = new ArrayList();

        foreach (Object item in list)
        {
            if (unique.Contains(item) == false) unique.Add(item);
        }
        return (unique);
    }

    public int Progress_ScaleTo1000(int progress_now, int progress_max)
    {
        // Maps progress to the range 0 to 1000.
        int progress_moveTo = 0; //Map lenth to 1000
        int divisor = 0;

        // Multiplying before dividing keeps integer precision. Example: 25 of 200 gives 25000 /
        // 200 = 125.
        progress_moveTo = (progress_now * 1000); //Map length to 1000

        divisor = progress_max;
        // A maximum of 0 gives 0 instead of a division by zero.
        if (divisor != 0) progress_moveTo = progress_moveTo / divisor;
        else progress_moveTo = 0;

        // At the very start the value is raised to 2 so that a bar shows some fill. Example: 0 of
        // 100 gives 2.
        if (progress_now <= 1 && progress_moveTo <= 0) progress_moveTo = 2; //Bump up 2 pixes  2 parts per 1000 is >0

        // Values above the maximum are clamped, so 300 of 200 gives 1000.
        if (progress_moveTo > 1000) progress_moveTo = 1000;
        int progress_moveToRelative = progress_moveTo;
        return (progress_moveToRelative);
    }

    public void ProgressBar_Loop(System.Windows.Forms.ProgressBar progress_bar)
    {
        // Makes the bar run in circles: it steps forward and wraps to 0 once it reaches Maximum.
        if (progress_bar == null) return;

        // PerformStep adds Step and stops at Maximum, so the next call sees the full bar and
        // resets it.
        if (progress_bar.Value >= progress_bar.Maximum) progress_bar.Value = 0;
        else progress_bar.PerformStep();
    }
    //---------------------------------
    //---------------------------------
    //FlashMagic User Processor
    //---------------------------------
    //Used as a tool... Clunky but works....
    //---------------------------------


    public bool FlashMagic_Run(string name, int comport, string hexfile_path_and_filename)
    {
		
        // Flashes a hex file over a COM port with the named rule by running FM.EXE with a
        // generated command line. Success needs a launch that Process_Run reports as successful
        // and an output file that contains neither "error" nor "failed".
        string fm_rule = null;
        FlashMagic_Rules rule = null;
        ArrayList results_list = null;
        string machine_name = null;

        if (name == null || hexfile_path_and_filename == null) return (false);

        // A fixed folder under the user's temp path holds the programmer's output file.
        if (!Directory.Exists(Path.GetTempPath() + "Priledor\\" + "PF1_FUD\\" + "FlashMagicTemp\\")) Directory.CreateDirectory(Path.GetTempPath() + "Priledor\\" + "PF1_FUD\\" + "FlashMagicTemp\\");
        // The old output file is deleted first so that a run which writes nothing cannot be judged
        // by a previous run's text.
        Utils_File.File_Delete(Path.GetTempPath() + "Priledor\\" + "PF1_FUD\\" + "FlashMagicTemp\\", "flash_magic_output.txt");

        // Rule names must match exactly; the first match wins.
        foreach (FlashMagic_Rules rul in flash_magic_rules)
        {
            if (rul.name == name)
            {
                rule = rul;
                break;
            }
        }

        // An unknown rule name fails before anything is launched.
        if (rule == null) return (false);

        fm_rule = "";

        // QUIET(...) goes first so that the programmer writes its messages to the output file read
        // below.
        fm_rule = fm_rule + "QUIET(\"" + Path.GetTempPath() + "Priledor\\" + "PF1_FUD\\" + "FlashMagicTemp\\" + "flash_magic_output.txt" + "\") ";
        fm_rule = fm_rule + rule.timeouts + " ";
        fm_rule = fm_rule + rule.hardware + " ";
        fm_rule = fm_rule + rule.com + " ";
        fm_rule = fm_rule + rule.device + " ";
        fm_rule = fm_rule + rule.erase + " ";
        fm_rule = fm_rule + rule.hexfile + " ";
        fm_rule = fm_rule + rule.verify + " ";

        machine_name = Convert.ToString(comport, 10);
        // The placeholders from FlashMagic_Rules_Define are filled here. Example: comport 5 turns
        // "COM(com_number, 115200)" into "COM(5, 115200)".
        fm_rule = fm_rule.Replace("com_number", machine_name);
        fm_rule = fm_rule.Replace("hexfile_path_and_filename", hexfile_path_and_filename);

        // The run waits for the programmer to exit, so the output file is complete before it is
        // read.
        if (Process_Run("FM.EXE", fm_rule, ProcessWaitForExit.YES, ProcessCreateWindow.YES, ProcessUseShell.NO, ProcessElevateToAdmin.NO) == false) return (false);
        // The output file is read back in full.
        results_list = FlashMagic_GetResults();

        if (results_list != null)
        {
            foreach (string str in results_list)
            {
                // Contains is case-sensitive, so only lower-case "error" and "failed" count as
                // failure.
                if (str.Contains("error") || str.Contains("failed"))
                {
                    return (false);
                }
            }
        }
        else return (false);

        // Also reached when the output file exists but is empty.
        return (true);
    }

    public ArrayList FlashMagic_GetResults()
    {
        // Reads the programmer's output from the same fixed temp path that FlashMagic_Run passes
        // in QUIET(...).
        ArrayList results;
        // A null result is treated by FlashMagic_Run as a failed run.
        results = Utils_File.File_Text_ReadAll(Path.GetTempPath() + "Priledor\\" + "PF1_FUD\\" + "FlashMagicTemp\\" + "flash_magic_output.txt");
        return results;
    }
    //---------------------
    //---------------------
    //Dialogs_Generic
    //---------------------

    //Summary: Use this call instead of a dialog
    public void Message_Info(string header, string message)
    {
        // These three helpers show a modal box with only an OK button; they differ only in the
        // icon and block until it is closed.
        MessageBox.Show(message, header, MessageBoxButtons.OK, MessageBoxIcon.Asterisk); //Show Message
    }

    public void Message_Error(string header, string message)
    {
        MessageBox.Show(message, header, MessageBoxButtons.OK, MessageBoxIcon.Error); //Show Message
    }

    public void Message_Exclamation(string header, string message)
    {
        MessageBox.Show(message, header, MessageBoxButtons.OK, MessageBoxIcon.Exclamation); //Show Message
    }


    //---------------------
    //---------------------
    //Cursor
    //---------------------

    public void CursorSetCurrent(Cursor cursor)
    {
        // Cursor.Current applies to the current UI thread and is reset by Windows Forms when the
        // application next processes messages.
        Cursor.Current = cursor;
    }

    //---------------------
    //---------------------
    //Clipboard_Management
    //---------------------
    //--------------
    public void Clipboard_Files_Add(string[] filenames_with_paths)
    {
    }

    public void Clipboard_Text_Add(string text)
    {
        // Uses the WPF clipboard, which needs an STA thread; a null text throws
        // ArgumentNullException.
        System.Windows.Clipboard.SetText(text);
    }

    //---------------------
    //---------------------
    //KeyEvents
    //---------------------

    public bool KeyEventArgs_IsKeyPaste(KeyEventArgs e)
    {
        // True only for Ctrl+V. Shift+Insert and context-menu pastes are not detected.
        if (e != null)
        {
            // e.Control is also true when other modifiers are held, so Ctrl+Shift+V counts as
            // well.
            if (e.Control && e.KeyCode == Keys.V) return (true);
        }
        return (false);
    }

    public bool Keyboard_IsKeyDown(System.Windows.Input.Key[] keys)
    {
        // True if any of the listed WPF keys is down at the moment of the call. Null or an empty
        // list gives false.
        if (keys == null) return (false);

        foreach (System.Windows.Input.Key key in keys)
        {
            // Reads the live keyboard state, not the state of any particular event.
            if (System.Windows.Input.Keyboard.IsKeyDown(key)) return (true);
        }
        return (false);
    }
    //-----------------
    //-----------------
    //Keyboard Validation
    //------------

    //V2.1
    public bool KeyEventArgs_IsKey0to9(KeyEventArgs e)
    {
        // Allows digit keys and the editing keys Left, Right, Back, Delete, Home and Insert.
        string strChar = null;
        if (e == null) return (false);

        // KeyValue is the virtual key code turned into a char; for the top-row digits this equals
        // '0' to '9'.
        strChar = System.Convert.ToString(System.Convert.ToChar(e.KeyValue));

        // && binds tighter than ||, so Shift rejects every key, including editing keys.
        if ((!System.Text.RegularExpressions.Regex.IsMatch(strChar, "[0-9]"))
            && e.KeyCode != Keys.Right && e.KeyCode != Keys.Left && e.KeyCode != Keys.Back && e.KeyCode != Keys.Delete
            && e.KeyCode != Keys.Home && e.KeyCode != Keys.Insert || e.Modifiers == Keys.Shift)
            return (false);

        return true;
    }

    public bool KeyEventArgs_IsKey0to9_AtoF(KeyEventArgs e)
    {
        // Like KeyEventArgs_IsKey0to9 but also lets the A to F keys through, which hex entry
        // fields need.
        string strChar = null;
        if (e == null) return (false);

        strChar = System.Convert.ToString(System.Convert.ToChar(e.KeyValue));

        // Letter keys report the upper-case code, so "A" to "F" match whatever the caps state is.
        if ((!System.Text.RegularExpressions.Regex.IsMatch(strChar, "[0-9A-Fa-f]"))
            && e.KeyCode != Keys.Right && e.KeyCode != Keys.Left && e.KeyCode != Keys.Back && e.KeyCode != Keys.Delete
            && e.KeyCode != Keys.Home && e.KeyCode != Keys.Insert || e.Modifiers == Keys.Shift)
            return (false);

        return true;
    }

    public bool KeyEventArgs_IsKeyFilenameCompliant(KeyEventArgs e)
    {
        // Allows chars that are valid in file names: letters, digits and space without Shift,
        // capital letters and one other key with Shift, and the editing keys in either case.
        string strChar = null;
        if (e == null) return (false);

        char key_char = System.Convert.ToChar(e.KeyValue);
        strChar = System.Convert.ToString(key_char);

        // When Shift is held, digits and space fall through to the editing key check and are
        // refused.
        if (e.Modifiers == Keys.Shift)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(strChar, "[A-Z]") == true) return (true);

            if (key_char == 189) return (true); //allow '_' under score
        }
        else
        {
            // Letter keys report upper-case codes, so the [a-z] part of this pattern does not
            // affect key events.
            if (System.Text.RegularExpressions.Regex.IsMatch(strChar, "[0-9A-Za-z ]") == true) return (true);
        }

        // Editing keys are allowed whatever the modifiers are.
        if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Left || e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete
            || e.KeyCode == Keys.Home || e.KeyCode == Keys.Insert)
        {
            return (true);
        }

        return (false);
    }

    public bool KeyEventArgs_IsKeyIpAddress(KeyEventArgs e)
    {
        // Allows digits, the '.' key and the editing keys, and rejects everything while Shift is
        // held.
        string strChar = null;
        if (e == null) return (false);

        strChar = System.Convert.ToString(System.Convert.ToChar(e.KeyValue));

        if (e.KeyValue == 190) //The '.' key. System convert didnt work on this 
        {
            strChar = ".";
        }

        // With the precedence of && over ||, Shift rejects even editing keys, as in the other
        // numeric filters.
        if ((!System.Text.RegularExpressions.Regex.IsMatch(strChar, "[.0-9]"))
            && e.KeyCode != Keys.Right && e.KeyCode != Keys.Left && e.KeyCode != Keys.Back && e.KeyCode != Keys.Delete
            && e.KeyCode != Keys.Home && e.KeyCode != Keys.Insert || e.Modifiers == Keys.Shift)
            return (false);

        return true;
    }
    //-----------------
    //-----------------
    //Analog Output Conversions
    //-----------------
    public float Permyriad_To_PercentOrPpm(int permyriad_value, int percent_or_ppm_max)
    {
        //2500 / 1000 / 100 = 0.25
        //0.25 * 85 = 21.25%
        float val = (float)(0.0000 + ((float)permyriad_value / 10000.0000) * (float)percent_or_ppm_max);
        // A permyriad of 10000 gives the full percent_or_ppm_max.
        return (val);
    }

    //V2.1
    public float Analog4to20_To_PercentOrPpm(int analog_value, int percent_or_ppm_max)
    {
        // Maps a 4000 to 20000 range onto 0 to percent_or_ppm_max. Example: 12000 with max 100
        // gives (8000 / 16000) * 100 = 50. Values below 4000 give negative results.
        float val = (float)((((float)(analog_value)) - 4000.0) / (16000.0) * (float)percent_or_ppm_max);
        return (val);
    }

    public int PercentOrPpm_To_Analog4to20(float percent_or_ppm_value, int percent_or_ppm_max)
    {
        // The inverse of Analog4to20_To_PercentOrPpm. Example: 50 of 100 gives 0.5 * 16000 + 4000
        // = 12000.
        int val;
        // A zero maximum returns 0 instead of dividing by zero; 0 lies below the 4000 start of the
        // range.
        if (percent_or_ppm_max == 0) return (0);

        float valf = (float)(((double)percent_or_ppm_value / (float)percent_or_ppm_max) * 16000.0000 + 4000.0000);
        // Convert.ToInt32 rounds half to even, so 0.5 steps go to the nearest even integer.
        val = Convert.ToInt32(valf);
        return (val);
    }
    //---------------------
    //---------------------
    //AutoScale Dialog For MCB
    //---------------------
    //-----
    //-- Public Utils Functions
    //-----

    public void AutoScale_Form(Form form)
    {
        // Scales a form's fonts, grid sizes and outer size by the user's auto-scale factor. It
        // returns at once when the factor is exactly 1, so calling it on unscaled systems changes
        // nothing.
        float autoscale_factor;
        List<Control> formControls = null;
        Control control = null;
        DataGridView gridView = null;
        DataGridViewColumn col = null;
        IEnumerator colEnum = null;
        ToolStrip statusStrip = null;
        ToolStripItem strip_item = null;
        IEnumerator itemIT_Enum = null;
        UserInfo userInfo = null;

        formControls = null;
        control = null;
        gridView = null;
        colEnum = null;
        col = null;
        statusStrip = null;
        itemIT_Enum = null;
        strip_item = null;

        // The null check comes before UserInfo is created, so a null form costs nothing.
        if (form == null) return;

        userInfo = new UserInfo();
        // The factor comes from UserInfo.Get_AutoScale_Factor.
        autoscale_factor = userInfo.Get_AutoScale_Factor();
        if (autoscale_factor == 1) return; // Dont change any fonts if we can avoid it!

        //SCALE FONTS: UserInfo.autoscale_factor that are user scaled!
        formControls = new List<Control>();
        // Every control at every depth is collected first, so the loop below sees nested controls
        // too.
        Controls_FindOfType(null, form.Controls, formControls);  //Inputs a collection of controls controls.  returns a list of controls

        // The form font is scaled first. Controls that inherit it pick up the new size themselves.
        form.Font = AutoScale_Font(form.Font, autoscale_factor); //1st - form's font //Scale Form parent Font

        // Control always has a Font property, so the property check below is true for every
        // control.
        foreach (Control ctrl in formControls) //2nd - Each form object...
        {
            if (ctrl.GetType().GetProperty("Font") != null)
            {
                // Comparing with the already scaled form font skips controls that inherit it,
                // which would otherwise be scaled twice. Only controls with their own font are
                // scaled here.
                if (Font_IsDifferent(form.Font, ctrl.Font) == true)
                {
                    ctrl.Font = AutoScale_Font(ctrl.Font, autoscale_factor);
                }
            }
            // Grids keep separate cell style fonts that do not follow the control font, so they
            // are scaled one by one.
            if (ctrl.GetType().Name == "DataGridView")
            {
                gridView = null;
                gridView = ctrl as DataGridView;
                gridView.DefaultCellStyle.Font = AutoScale_Font(gridView.DefaultCellStyle.Font, autoscale_factor);
                gridView.RowsDefaultCellStyle.Font = AutoScale_Font(gridView.RowsDefaultCellStyle.Font, autoscale_factor);

                foreach (DataGridViewColumn column in gridView.Columns)
                {
                    col = column;
                    col.DefaultCellStyle.Font = AutoScale_Font(col.DefaultCellStyle.Font, autoscale_factor);

                    // Columns in other auto-size modes get their width from the grid, so only
                    // fixed-width columns are widened.
                    if (col.AutoSizeMode == DataGridViewAutoSizeColumnMode.NotSet || col.AutoSizeMode == DataGridViewAutoSizeColumnMode.None)
                    {
                        col.Width = (int)((float)col.Width * (float)autoscale_factor);
                    }
                }
                // The header height grows with the header text.
                gridView.ColumnHeadersHeight = ((int)((float)gridView.ColumnHeadersHeight * autoscale_factor));
            }
            // Status strip items keep their own fonts; only those that differ from the strip's
            // font are scaled.
            if (ctrl.GetType().Name == "StatusStrip")
            {
                statusStrip = null;
                statusStrip = ctrl as ToolStrip;
                {
                    foreach (ToolStripItem it in statusStrip.Items)
                    {
                        strip_item = it;
                        // ctrl.Font is the strip's font at this point, which may have been scaled
                        // a few lines earlier.
                        if (Font_IsDifferent(ctrl.Font, strip_item.Font))
                        {
                            strip_item.Font = AutoScale_Font(strip_item.Font, autoscale_factor);
                        }
                    }
                }
            }
        }
        //----
        //4TH - Scale form Dimensions Now
        if (form.MaximumSize.Width != 0 && form.MaximumSize.Height != 0)
        {
            // The outer size grows by a small fixed step rather than in proportion. Example:
            // factor 1.25 gives (int)12.5 = 12, so width grows by 4 and height by 8.
            int offset_x = (int)(autoscale_factor * 10) - 8;
            int offset_y = (int)(autoscale_factor * 10) - 4;

            // The maximum size is raised first, so the larger Size set next is not clamped back.
            Size max_size_new = new Size((form.MaximumSize.Width + offset_x), (form.MaximumSize.Height + offset_y));
            form.MaximumSize = max_size_new;

            Size size_new = new Size((form.Width + offset_x), (form.Height + offset_y));
            form.Size = size_new;

            // The client area is grown after the outer size, so both changes add up.
            Size client_size_new = new Size((form.ClientSize.Width + offset_x), (form.ClientSize.Height + offset_y));
            form.ClientSize = client_size_new;
        }
        //----
    }

    //V2.1
    public void AutoScale_Form_Undo(Form form)
    {
        // Reverses AutoScale_Form's font and width change while the form is hidden, returning at
        // once when the factor is 1. Only the form font and width are restored.
        float autoscale_factor;
        int offset;
        Font font_new = null;
        UserInfo userInfo = null;

        font_new = null;
        if (form == null) return;

        userInfo = new UserInfo();
        // The same UserInfo factor as AutoScale_Form, so the two cancel out only if the factor has
        // not changed in between.
        autoscale_factor = userInfo.Get_AutoScale_Factor();
        if (autoscale_factor == 1) return; // Dont change any fonts if we can avoid it!
        // The form is hidden first, so the resize and font change are not seen as they happen.
        form.Hide();

        //Resize Form to save room
        if ((form.MaximumSize.Width != 0) & (form.MaximumSize.Height != 0))
        {
            // The same width step as AutoScale_Form. Example: factor 1.25 gives 12 - 8 = 4. The
            // height is not restored here.
            offset = (int)(autoscale_factor * 10) - 8;

            Size maxsize_new = new Size((form.MaximumSize.Width - offset), form.MaximumSize.Height);
            form.MaximumSize = maxsize_new;

            Size size_new = new Size((form.Width - offset), form.Height);
            form.Size = size_new;
        }

        // Example: 15 px divided by 1.25 gives 12 px again.
        float newFontSize = ((float)(form.Font.Size) / autoscale_factor);
        // The new font keeps the form font's unit, like those made by AutoScale_Font.
        font_new = new Font(form.Font.Name, newFontSize, form.Font.Style, form.Font.Unit);
        form.Font = font_new;
    }

    //---------------------
    //---------------------
    //Form Manipulation
    //---------------------

    //V2.1
    //Draws Controls without the scintilating false-color in between the UI updates
    public void Control_DoubleBuffering_Enable(object obj)
    {
        // Turns on the protected DoubleBuffered property through reflection, because it cannot be
        // set from outside the control's own class. Objects without that property are left
        // untouched.
        PropertyInfo dbuff;
        Type t = null;
        dbuff = null;

        if (obj != null)
        {
            t = obj.GetType();
            // NonPublic is needed because the property is protected on Control.
            dbuff = t.GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);

            if (dbuff != null)
            {
                // Set in this way, painting goes through an off-screen buffer, which cuts flicker
                // on frequently updated controls.
                dbuff.SetValue(obj, true, null);
            }
        }
    }

    //---------------------
    //---------------------
    //String_Coversions
    //---------------------

    public string Status_ConvertToString(int status)
    {
        // Maps status codes 2, 3 and 5 to 10 to display words. Every other code, including 4,
        // gives "???".
        switch (status)
        {
            case (int)'\x02': return ("PRE-IDLE");
            case (int)'\x03': return ("IDLE");
            case (int)'\x05': return ("START");
            case (int)'\x06': return ("BUSY");
            case (int)'\x07': return ("PASS");
            case (int)'\x08': return ("FAIL");
            case (int)'\x09': return ("RETRY");
            case (int)'\x0A': return ("ABORT");
        }
        return ("???");
    }

    /// <summary>
    /// Returns a value from min inclusive to max exclusive. min greater than max throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public int RandomNumber_Generate_32bit(int min, int max)
    {
        int rand;
        Random rand_class = null;

        rand_class = new Random();

        // Random.Next never returns max, so Generate(1, 10) gives 1 to 9.
        rand = rand_class.Next(min, max);

        return (rand);
    }

    public string ToolName_ReturnLast_X_Parts(string tool_name_full, int x)
    {
        // Splits a name on hyphens and rebuilds the last x parts joined by " - ". Example: "A-B-C"
        // with 2 gives "B - C". x = 0 gives "" and null input gives "".
        int i, count;
        string[] parts = null;
        string ret_string = null;
        // The lookahead leaves a hyphen in place when the character given in the pattern follows
        // it, so that pair is not used as a split point.
        string regEx = @"-(?!\" + '\x203A' + @")";
        if (tool_name_full == null) return ("");

        ret_string = "";
        // Regex.Split keeps empty parts, so adjacent hyphens give an empty part that counts toward
        // x.
        parts = Regex.Split(tool_name_full, regEx);

        count = 0;
        // The parts are walked from the end so that the newest parts are kept.
        for (i = parts.Length - 1; i >= 0; i = i - 1)
        {
            // The loop stops once x parts have been added; fewer parts than x returns all of them.
            if (count == x) break;

            // A separator is placed before the text built so far, giving left-to-right order in
            // the result.
            if (ret_string.Length > 0) ret_string = " - " + ret_string; //Add from right to left
            ret_string = parts[(i)].Trim() + ret_string;

            count = count + 1;
        }
        return (ret_string);
    }
    //---

    public static Object Combobox_Value_Get(ComboBox combobox)
    {
        if (combobox == null) return (null);

        // The display text of the selected item is returned instead of the item object itself.
        return (combobox.GetItemText(combobox.SelectedItem)); //Passing user data on error, so return via text
    }

    //------------------
    //Colour-Management
    //------------------

    public static Color Colour_FromRgb(byte red, byte green, byte blue)
    {
        // The result is fully opaque, because this FromArgb overload uses an alpha of 255.
        Color colour = System.Drawing.Color.FromArgb((int)red, (int)green, (int)blue);

        return colour;
    }

    public static Color Colour_AdjustIntensity(Color colour, int percentage) //-100 to 100
    {
        // Positive percentages move each channel toward 255 and negative ones toward 0, both in
        // proportion. The result is always opaque, whatever the input's alpha was.
        byte red, green, blue;
        Color new_clr;
        byte red_diff, green_diff, blue_diff;

        // The distance to white for each channel, used when brightening.
        red_diff = (byte)(0xFF - colour.R);
        green_diff = (byte)(0xFF - colour.G);
        blue_diff = (byte)(0xFF - colour.B);

        red = 0;
        green = 0;
        blue = 0;

        // A percentage of 0 falls into the darkening branch and leaves the colour unchanged.
        if (percentage > 0)
        {
            // Example: R = 100 at +50: the distance 155 gives 77.5, Convert.ToByte rounds half to
            // even to 78, so R becomes 178.
            red = (byte)(System.Convert.ToByte(((double)percentage / 100.0) * (double)red_diff) + colour.R);
            green = (byte)(System.Convert.ToByte(((double)percentage / 100.0) * (double)green_diff) + colour.G);
            blue = (byte)(System.Convert.ToByte(((double)percentage / 100.0) * (double)blue_diff) + colour.B);
        }
        else
        {
            // The sign is dropped so that the same proportion math can darken.
            percentage = Math.Abs(percentage); //Remove sign

            // Example: R = 100 at -50 takes off 50, giving 50; -100 gives black.
            red = (byte)((double)colour.R - System.Convert.ToByte(((double)percentage / 100.0) * (double)colour.R));
            green = (byte)((double)colour.G - System.Convert.ToByte(((double)percentage / 100.0) * (double)colour.G));
            blue = (byte)((double)colour.B - System.Convert.ToByte(((double)percentage / 100.0) * (double)colour.B));
        }
        // Alpha is not copied from the input.
        new_clr = System.Drawing.Color.FromArgb((int)red, (int)green, (int)blue);
        return (new_clr);
    }


    public static Color Colour_AdjustOpacity(Color colour, int percentage) //0 to 100
    {
        // Sets alpha from a percentage from 0 to 100 and keeps RGB. Negative percentages act like
        // their positive values.
        Color colorval;
        int red, green, blue;
        byte color_alpha;

        // The sign is dropped, so -50 gives the same result as 50.
        percentage = Math.Abs(percentage); //Remove sign

        // Example: 50 gives 127.5, which Convert.ToByte rounds half to even to 128. Values above
        // 100 go past 255 and throw OverflowException.
        color_alpha = System.Convert.ToByte(((float)percentage * 255.0 / 100.0));
        blue = colour.B;
        green = colour.G;
        red = colour.R;
        // Only alpha changes; red, green and blue come from the input colour.
        colorval = System.Drawing.Color.FromArgb(color_alpha, red, green, blue);
        return (colorval);
    }
}
