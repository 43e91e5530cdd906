namespace RemoteGate
{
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
