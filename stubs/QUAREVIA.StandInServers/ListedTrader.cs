// Stand-in: the traders that the stand-in servers of the trading platform accept (read from traders.txt).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace QUAREVIA.StandInServers
{
    public sealed class ListedTrader
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public int Id { get; set; }
        public string Location { get; set; }

        /// <summary>Ids of the feature enablements that the SmartClient gives the trader.</summary>
        public int[] Features { get; set; }

        /// <summary>
        /// Reads a traders file: one trader a line, "name password id location features" separated by tabs or spaces (features:
        /// enablement ids separated by commas, "-": none); # starts a comment.
        /// Without a path, reads traders.txt beside this assembly.
        /// </summary>
        public static IList<ListedTrader> Load(string path = null)
        {
            path = path ?? Path.Combine(Path.GetDirectoryName(typeof(ListedTrader).Assembly.Location), "traders.txt");
            return File.ReadAllLines(path)
                .Select(line => line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length > 0)
                .Select(fields => new ListedTrader
                {
                    Name = fields[0],
                    Password = fields[1],
                    Id = int.Parse(fields[2], CultureInfo.InvariantCulture),
                    Location = fields[3],
                    Features = fields[4].Split(new[] { ',', '-' }, StringSplitOptions.RemoveEmptyEntries).Select(id => int.Parse(id, CultureInfo.InvariantCulture)).ToArray()
                })
                .ToList();
        }

        public static ListedTrader Find(IEnumerable<ListedTrader> traders, string name)
        {
            return traders.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
