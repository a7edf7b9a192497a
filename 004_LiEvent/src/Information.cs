/*
 * Holds one mutable pair of name and value strings, and its ToString renders it as name = "value"
 * for display.
 */
namespace LiEvent
{
    public class Information
    {
        public Information() { }

        public Information(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public override string ToString()
        {
            return string.Format("{0} = \"{1}\"", Name, Value);
        }
    }
}
