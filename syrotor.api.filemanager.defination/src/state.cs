/*
 * Describes one named item's outcome with message, exception text and an integer code written only
 * when positive.
 */
namespace syrotor.api.filemanager.defination
{
    public class State
    {
        public State()
        {

        }

        public string name { get; set; }
        public string message { get; set; }
        public string exception { get; set; }
        public int state { get; set; }
        public bool ShouldSerializestate()
        {
            return (state > 0);
        }
    }
}
