/*
 * Pairs a name with a value in a small mutable record, both set by its one constructor.
 */
namespace WelnoTra.WebApi.Models
{
    public class ApiErrorContext
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public ApiErrorContext(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
