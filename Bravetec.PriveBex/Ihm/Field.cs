namespace Bravetec.PriveBex.Ihm
{
    /// <summary>
    /// One field of a shared database: its name and its value, the value editable in a grid.
    /// </summary>
    public class Field
    {
        private readonly string name;
        private string value;

        public Field(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public string Name
        {
            get { return name; }
        }

        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }
}
