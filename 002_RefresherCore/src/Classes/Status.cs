/*
 * Plain status payload with a tag, integer success and error fields, and info and error texts.
 */
namespace RefresherCore.Classes
{
    public class Status
    {
        public string Tag { get; set; }
        public int Success { get; set; }
        public int Error { get; set; }
        public string Info_msg { get; set; }
        public string Error_msg { get; set; }
    }
}
