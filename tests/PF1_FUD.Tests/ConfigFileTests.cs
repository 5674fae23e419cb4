using System;
using Xunit;

public class ConfigFileTests
{
    [Fact]
    public void BoolKeys_SurviveASaveAndReload_AndAMissingKeyKeepsItsDefault()
    {
        string name = "test_" + Guid.NewGuid().ToString("N");
        using (ConfigFile cfg = new ConfigFile(name))
        {
            cfg.WriteKeyBool("flag", true);
            Assert.False(cfg.ReadKeyBool("missing", false));
        }

        using (ConfigFile cfg = new ConfigFile(name))
        {
            Assert.True(cfg.ReadKeyBool("flag", false));
            Assert.False(cfg.ReadKeyBool("missing", true));
        }
    }
}
