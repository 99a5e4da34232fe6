/*
 * Registers two primitives, Folder, which looks a name up in a dictionary, and Servers, which
 * splits a name on '+', and checks how EvaluateString expands the $(Section.Name) macros with
 * them.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    public class MacroInterpreterTests
    {
        private readonly MacroInterpreter _interpreter = new MacroInterpreter();

        public MacroInterpreterTests()
        {
            var folders = new Dictionary<string, string> { { "Home", "/home/trader" }, { "Logs", "/var/log/trader" } };
            _interpreter.Add(new MacroInterpreterPrimitive("Folder", name => new[] { folders[name] }));
            _interpreter.Add(new MacroInterpreterPrimitive("Servers", name => name.Split('+')));
        }

        [Fact]
        public void EvaluateStringReplacesEachMacroByTheValuesOfItsSection()
        {
            // folder and Folder both resolve, so section names match without regard to case;
            // Servers yields two values, which come out joined by ';' as gw1;gw2.
            string result = _interpreter.EvaluateString("cd $(folder.Home)/bin && tail $(Folder.Logs)/api.log; ping $(Servers.gw1+gw2)");

            Assert.Equal("cd /home/trader/bin && tail /var/log/trader/api.log; ping gw1;gw2", result);
        }

        [Fact]
        public void MacroOfNoKnownSectionFails()
        {
            // Quotes has no primitive, so evaluation throws instead of leaving the macro text in
            // place.
            var error = Assert.Throws<InvalidOperationException>(() => _interpreter.EvaluateString("last: $(Quotes.Last)"));

            Assert.Equal("Unknown macro: 'Quotes.Last'.", error.Message);
        }
    }
}
