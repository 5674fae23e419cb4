/*
 * Tests Utils and Utils_Graphics with xUnit: pure helpers are checked against hand-worked values,
 * a Modbus map CSV is written to disk and parsed back, and FlashMagic_Run is driven against an
 * FM.EXE placed in the working folder. The map and flashing classes create their files in the
 * constructor and remove them in Dispose. xUnit runs these around each test, so each test gets a
 * freshly parsed map and a fresh copy of the executable.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class UtilsTests
{
    readonly Utils utils = new Utils();

    [Fact]
    public void Crc16_IsTheModbusCrcOfTheBytes()
    {
        // 0x4B37 is the standard Modbus CRC-16 check value for the ASCII digits 1 to 9.
        Assert.Equal(0x4B37, utils.Crc16(System.Text.Encoding.ASCII.GetBytes("123456789")));
    }

    [Fact]
    public void ConvertUcArrayToInt16BE_ReadsTwoBytesHighFirstAndUnsigned()
    {
        // The offset picks the byte pair. From index 2, 0xFF then 0xFE gives 0xFFFE, which must
        // come back as 65534, not -2.
        Assert.Equal(0xFFFE, Utils.Convert_ucArray_To_Int16BE(new byte[] { 0x12, 0x34, 0xFF, 0xFE }, 2));
        Assert.Equal(0x1234, Utils.Convert_ucArray_To_Int16BE(new byte[] { 0x12, 0x34, 0xFF, 0xFE }, 0));
    }

    /// <summary>
    /// Each ValueBits_Ctrl is read as start bit, width and format. In 0xAB4, bit 2 is 1 (YES), bit
    /// 3 is 0 (0), bit 4 is 1 (ON) and bit 0 is 0 (the open-switch symbol). The 8 bits from bit 4
    /// are 0xAB, shown as AB.
    /// </summary>
    [Fact]
    public void ConvertValueBitsToStrings_ShowsEachFieldInItsFormat()
    {
        // 0xAB4 = 1010 1011 0100
        string[] shown = utils.Convert_ValueBits_ToStrings(0xAB4, new[]
        {
            new ValueBits_Ctrl(2, 1, Bits_Disp_Format.no_YES),
            new ValueBits_Ctrl(3, 1, Bits_Disp_Format.zero_one),
            new ValueBits_Ctrl(4, 1, Bits_Disp_Format.off_ON),
            new ValueBits_Ctrl(0, 1, Bits_Disp_Format.sw_symbol01),
            new ValueBits_Ctrl(4, 8, Bits_Disp_Format.hex07FFF),
        });

        Assert.Equal(new[] { "YES", "0", "ON", "o/ o", "AB" }, shown);
    }

    [Fact]
    public void IntFindWithinRanges_NumbersThePairHoldingTheValue()
    {
        // The array holds low/high pairs. The result is the 1-based number of the pair holding the
        // value: 25 lies in 20..29 and gives 2, while 15 falls between the pairs and gives 0.
        int[] ranges = { 0, 9, 20, 29 };
        Assert.Equal(2, utils.Int_FindWithinRanges(25, ranges));
        Assert.Equal(0, utils.Int_FindWithinRanges(15, ranges));
    }

    [Fact]
    public void ImageResize_ScalesEachSideByItsPercentage()
    {
        // 400 x 300 at 50 percent on each side gives 200 x 150.
        using (Bitmap image = new Bitmap(400, 300))
            Assert.Equal(new Size(200, 150), Utils_Graphics.Image_Resize(image, 50, 50).Size);
    }

    [Fact]
    public void AutoScaleForm_GrowsAPointSizedFontAndUndoBringsItBack()
    {
        using (UserInfo info = new UserInfo())
        using (Form form = new Form { Font = new Font("DejaVu Sans", 10, GraphicsUnit.Point) })
        {
            // The finally block sets the factor back to 1 even when an assertion fails, so 1.5
            // does not stay set after this test.
            try
            {
                info.Set_AutoScale_Factor(1.5f);
                utils.AutoScale_Form(form);
                // 10 pt times 1.5 gives 15 pt. The undo must return the starting size, checked to
                // two decimals.
                Assert.Equal(15f, form.Font.SizeInPoints, 2);
                utils.AutoScale_Form_Undo(form);
                Assert.Equal(10f, form.Font.SizeInPoints, 2);
            }
            finally
            {
                info.Set_AutoScale_Factor(1);
            }
        }
    }

    [Fact]
    public void UserIsPriledorEmployee_IsFalseOnThisMachine()
    {
        Assert.False(utils.User_IsPriledorEmployee());
    }
}

/// <summary>
/// A Modbus map as ModbusMapInfo_Get_All reads it from "Modbus Maps" beside the program.
/// </summary>
public class ModbusMapTests : IDisposable
{
    readonly Utils utils = new Utils();
    readonly string file = Path.Combine(TestSupport.ExeDir, "Modbus Maps", "test_map.csv");
    readonly ModbusMapInfo map;

    public ModbusMapTests()
    {
        // Each bit-description row is a key followed by 16 names. The "STATUS <ABC>" row is the
        // variant of STATUS tagged for system type ABC.
        string status = "STATUS", abc = "STATUS <ABC>", alarms = "ALARMS";
        for (int i = 0; i < 16; i++)
        {
            status += ",b" + i;
            abc += ",a" + i;
            alarms += ",alarm " + i;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // Register rows follow the commented column order. Register 100's names field holds an
        // <ABC>-tagged name and an untagged one, separated by a semicolon, and its bit-description
        // column points at the STATUS rows.
        File.WriteAllLines(file, new[]
        {
            "[SECTION-MODBUS MAP REGISTERS]",
            "// address,access,names,description,description list,bit descriptions,special data",
            "100,RW,<ABC>Pump speed;Speed,Speed of the pump,slow;fast,STATUS,x10",
            "101,RO,Alarm flags,Alarm register,,ALARMS,",
            "[SECTION-REGISTER BIT DESCRIPTIONS]",
            status, abc, alarms,
            "[SECTION-VERSION]",
            "2.1,2026",
        });
        map = utils.ModbusMapInfo_Get_All("test_map");
    }

    public void Dispose()
    {
        // Deletes the whole Modbus Maps folder and its contents, not just the test file.
        Directory.Delete(Path.GetDirectoryName(file), true);
    }

    [Fact]
    public void GetAll_ReadsTheRegistersBitDescriptionsAndVersion()
    {
        Assert.Equal("2.1", map.map_version);
        Assert.Equal(new[] { 100, 101 }, map.reg_addr);

        // Register 101 has no tagged names, so the ABC system type gets its plain name. Its empty
        // description-list field yields an empty list.
        ModbusMapInfo_Item item = utils.ModbusMapInfo_Get_ItemSet(map, 101, "ABC");

        Assert.Equal("Alarm flags", item.reg_name);
        Assert.Equal("Alarm register", item.reg_desc);
        Assert.Empty(item.reg_desc_list);
        Assert.Equal("alarm 15", item.bit_desc_list[15]);
        Assert.Equal("x10", utils.ModbusMapInfo_Get_SpecialData1(map, 100));
        // Address 102 is not in the map, so the lookup returns null.
        Assert.Null(utils.ModbusMapInfo_Get_SpecialData1(map, 102));
    }

    [Theory]
    [InlineData("ABC", "Pump speed")]
    [InlineData("ABC[EU]", "Pump speed")]      // the [region] part is dropped when the full type has no name
    [InlineData("XYZ", "<ABC>Pump speed")]     // no name for the type: the first entry, as stored
    public void GetRegisterName_PicksTheNameTaggedWithTheSystemType(string sys_type, string name)
    {
        Assert.Equal(name, utils.ModbusMapInfo_Get_RegisterName(map, 100, sys_type));
    }

    [Theory]
    [InlineData("ABC", "a0")]
    [InlineData("ABC[EU]", "a0")]
    [InlineData("", "b0")]                     // the untagged set serves every other system
    [InlineData("XYZ", "b0")]
    public void GetRegisterBitNames_PrefersTheSetTaggedWithTheSystemType(string sys_type, string bit0)
    {
        Assert.Equal(bit0, utils.ModbusMapInfo_Get_RegisterBitNames(map, "STATUS", sys_type)[0]);
        Assert.Null(utils.ModbusMapInfo_Get_RegisterBitNames(map, "NONE", sys_type));
    }

    [Fact]
    public void ClearBitDescListsForRange_EmptiesOnlyTheRegistersInTheRange()
    {
        // The range 101 to 200 covers only the second register. The ALARMS entry in
        // reg_bit_dictionary must keep its names, so the clear empties the per-register list
        // without touching the dictionary.
        utils.ModbusMapInfo_Clear_BitDescLists_ForRange(map, 101, 200);

        Assert.Empty(map.bit_desc_list[1]);
        Assert.Equal("b0", map.bit_desc_list[0][0]);
        Assert.Equal("alarm 0", map.reg_bit_dictionary["ALARMS"][0]);
    }
}

/// <summary>
/// FlashMagic_Run against the FM.EXE stand-in (stubs/FM.EXE), put in the working folder the
/// program runs it from.
/// </summary>
public class FlashMagicTests : IDisposable
{
    readonly Utils utils = new Utils();
    readonly string fm = Path.Combine(Environment.CurrentDirectory, "FM.EXE");
    readonly string hex = Path.Combine(Path.GetTempPath(), "pf1_test.hex");
    readonly string output = Path.Combine(Path.GetTempPath(), "Priledor", "PF1_FUD", "FlashMagicTemp", "flash_magic_output.txt");

    public FlashMagicTests()
    {
        // The file is copied over any existing one and marked executable with chmod so it can be
        // launched as a process.
        File.Copy(Path.Combine(TestSupport.RepoRoot, "stubs", "FM.EXE"), fm, true);
        TestSupport.Run("chmod", "+x \"" + fm + "\"");
    }

    public void Dispose()
    {
        File.Delete(fm);
        File.Delete(hex);
    }

    [Fact]
    public void FlashMagicRun_ProgramsAValidHexFile()
    {
        // These are Intel HEX records. The data record ends with its checksum, 0x40, which makes
        // the record's bytes sum to zero mod 256. The end-of-file record follows.
        File.WriteAllLines(hex, new[] { ":10010000214601360121470136007EFE09D2190140", ":00000001FF" });

        Assert.True(utils.FlashMagic_Run("PF1_BOOTLOADER", 5, hex));

        // The port number 5 shows up as "COM 5" in the output line.
        Assert.Equal("COM 5: " + hex + " programmed and verified", File.ReadAllText(output).Trim());
    }

    [Fact]
    public void FlashMagicRun_FailsOnARecordWithABadChecksum()
    {
        // This is the same record with the checksum raised to 0x41, so the sum is off by one and
        // the run must report an error.
        File.WriteAllLines(hex, new[] { ":10010000214601360121470136007EFE09D2190141", ":00000001FF" });

        Assert.False(utils.FlashMagic_Run("PF1_BOOTLOADER", 5, hex));

        Assert.Contains("error", File.ReadAllText(output));
    }

    [Fact]
    public void FlashMagicRun_FailsOnAnUnknownRuleBeforeLaunchingAnything()
    {
        File.WriteAllLines(hex, new[] { ":00000001FF" });

        // The rule name is checked first, so with an unknown rule no output file is written.
        Assert.False(utils.FlashMagic_Run("NO_SUCH_RULE", 5, hex));

        Assert.False(File.Exists(output));
    }
}
