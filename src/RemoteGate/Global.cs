/*
 * Holds a shared log writer whose file sits beside the running assembly, and a name/id pair that
 * the form binds to its card-type drop-down.
 */
using System.IO;

using NorleRio;

namespace RemoteGate
{
    public static class Global
    {
        public static MessLog messLog = new MessLog(Path.Combine(Path.GetDirectoryName(typeof(Global).Assembly.Location), "RemoteGate.log"));
    }

    public class CardTypeItem
    {
        private string name;
        private int id;

        public CardTypeItem(string name, int id)
        {
            this.Name = name;
            this.Id = id;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public int Id
        {
            get { return id; }
            set { id = value; }
        }
    }
}
