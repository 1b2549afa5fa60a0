/*
 * Wraps one mode choice as its Name string.
 */
namespace BrivoNex.Models.Ingress
{
    public class ModeChoice
    {
        public string Name { get; set; }
    }
}
