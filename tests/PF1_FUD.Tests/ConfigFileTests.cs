/*
 * Checks that ConfigFile keeps typed keys, a form's placement and named text blocks between
 * objects opened on the same name, and that UserInfo keeps its settings and limits its scale
 * factor. Each test gets its own random config name, so no test reads another's keys.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

public class ConfigFileTests
{
    /// <summary>
    /// xunit builds a new instance for every test, so each test also gets a new name.
    /// </summary>
    readonly string name = "test_" + Guid.NewGuid().ToString("N");

    [Fact]
    public void KeysOfEachType_SurviveASaveAndReload_AndAMissingKeyKeepsItsDefault()
    {
        using (ConfigFile cfg = new ConfigFile(name))
        {
            cfg.WriteKeyStr("text", "PF1");
            cfg.WriteKeyStr("equation", "a=b");
            cfg.WriteKeyInt("number", -42);
            cfg.WriteKeyFloat("fraction", 1.5f);
            cfg.WriteKeyBool("flag", true);
            // Reading a missing key stores its default: the second object below asks with true and
            // still gets false.
            Assert.False(cfg.ReadKeyBool("missing", false));
        }

        // A second object on the same name, so the values below must come back through what the
        // first one saved.
        using (ConfigFile cfg = new ConfigFile(name))
        {
            Assert.Equal("PF1", cfg.ReadKeyStr("text", ""));
            Assert.Equal("a=b", cfg.ReadKeyStr("equation", ""));
            Assert.Equal(-42, cfg.ReadKeyInt("number", 0));
            Assert.Equal(1.5f, cfg.ReadKeyFloat("fraction", 0));
            Assert.True(cfg.ReadKeyBool("flag", false));
            Assert.False(cfg.ReadKeyBool("missing", true));
        }
    }

    [Fact]
    public void FormKeys_BringASavedFormBackOnScreenAtItsSize()
    {
        // The location lies off every screen; ReadKeysForm is expected to bring it to the primary
        // working area's corner while keeping the size.
        using (Form form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(50000, 50000), Size = new Size(420, 330) })
        using (ConfigFile cfg = new ConfigFile(name))
        {
            cfg.WriteKeysForm(form);

            using (Form restored = new Form())
            {
                cfg.ReadKeysForm(restored);

                Assert.Equal(Screen.PrimaryScreen.WorkingArea.Location, restored.Location);
                Assert.Equal(new Size(420, 330), restored.Size);
            }
        }
    }

    [Fact]
    public void TextBlocks_AreKeptBesideTheConfigFile()
    {
        using (ConfigFile cfg = new ConfigFile(name))
        {
            cfg.WriteTextLines("notes", new[] { "line one", "", "line three" });

            Assert.Equal(new[] { "line one", "", "line three" }, cfg.ReadTextLines("notes"));
            // An unknown block gives null rather than an empty array.
            Assert.Null(cfg.ReadTextLines("missing"));
        }
    }

    [Fact]
    public void UserInfo_KeepsItsSettingsAndOnlyScaleFactorsFrom1To2()
    {
        using (UserInfo info = new UserInfo())
        {
            try
            {
                info.Set_All(new UserInfoData { email = "a@b.c", license_key = "", licensed = false, autoscale_factor = 1 });
                Assert.Equal("a@b.c", info.Get_All().email);

                info.Set_AutoScale_Factor(1.5f);
                Assert.Equal(1.5f, info.Get_AutoScale_Factor());
                // 2.5 lies outside 1 to 2, and the factor falls back to 1 rather than keeping 1.5.
                info.Set_AutoScale_Factor(2.5f);
                Assert.Equal(1f, info.Get_AutoScale_Factor());
            }
            finally
            {
                // Put back to 1 because UserInfo's settings sit in the user's config folder, which
                // the tests share.
                info.Set_AutoScale_Factor(1);
            }
        }
    }
}
