/*
 * Calls the CalsaLio_DummyPlugin and MyTorlafenSQL plugins from BASIC programs through Basic.Run
 * and checks their printed output and the lists they return. The SQL tests need a reachable
 * database server. Connect supplies the leading arguments shared by every connect call.
 */
using System;
using Xunit;

namespace CalsaLio.Tests
{
    public class PluginTests
    {
        // The MariaDB that .ci/run starts (database, user and password it creates).
        static readonly string Connect = "\"connect\", \"" + (Environment.GetEnvironmentVariable("CALSALIO_TEST_DB_HOST") ?? "127.0.0.1") + "\", \"calsalio_test\", \"calsalio\", ";

        [Fact]
        public void DummyPluginPrintsItsValuesAndWorksWithPluginCommands()
        {
            // The dummy plugin prints each argument on its own line and R receives 1. The
            // backquote commands then list it, show its help, unload it and load it again.
            string output = Basic.Run(null,
                "10 R = PLUGIN(\"CalsaLio_DummyPlugin\", 1, \"two\", 3.5)\n20 PRINT \"R=\", R\nRUN\n" +
                "`diag plugins\n`help CalsaLio_DummyPlugin\n`unloadplugin CalsaLio_DummyPlugin\n`loadplugin CalsaLio_DummyPlugin\n`quit\n");
            Assert.Contains("1\ntwo\n3.5\nR=1\n", output);
            Assert.Contains("CalsaLio_DummyPlugin - a demo plugin - takes a list of values and prints them out.", output);
            Assert.Contains("This just takes a list of values and prints them out.", output);
            Assert.Contains("Plugin: CalsaLio_DummyPlugin unloaded", output);
            Assert.Contains("Plugin: CalsaLio_DummyPlugin loaded", output);
        }

        [Fact]
        public void MySqlPluginConnectsUpdatesAndQueries()
        {
            string output = Basic.Run(
                "10 R = MyTorlafenSQL(" + Connect + "\"calsalio\")\n" +
                "20 VOID PLUGIN(\"MyTorlafenSQL\", \"update\", \"DROP TABLE IF EXISTS plugintest\")\n" +
                "30 VOID PLUGIN(\"MyTorlafenSQL\", \"update\", \"CREATE TABLE plugintest (id INT, name VARCHAR(20))\")\n" +
                "40 U = PLUGIN(\"MyTorlafenSQL\", \"update\", \"INSERT INTO plugintest VALUES (1, 'one'), (2, 'two')\")\n" +
                "50 Q = PLUGIN(\"MyTorlafenSQL\", \"query\", \"SELECT id, name FROM plugintest ORDER BY id\")\n" +
                "60 PRINT R(0), \" \", U(0), \" \", Q(0)(0), Q(0)(1), \" \", Q(1)(0), Q(1)(1)\n");
            Assert.Contains("1 1 1one 2two", output);
        }

        [Fact]
        public void MySqlPluginFailuresPrintItsMessagesAndReturnItsFailureValues()
        {
            string output = Basic.Run(
                "10 Q = PLUGIN(\"MyTorlafenSQL\", \"query\", \"SELECT 1\")\n" +
                "20 R = PLUGIN(\"MyTorlafenSQL\", " + Connect + "\"wrong\")\n" +
                "30 R = PLUGIN(\"MyTorlafenSQL\", " + Connect + "\"calsalio\")\n" +
                "40 R = PLUGIN(\"MyTorlafenSQL\", " + Connect + "\"wrong\")\n" +
                "50 PRINT \"[\", Q(0), \"]\", R(0)\n");
            Assert.Contains("Need to establish a connection string first", output);
            Assert.Contains("Error connecting to the server", output);
            Assert.Contains("[]0", output);
        }
    }
}
