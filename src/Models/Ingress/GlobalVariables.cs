/*
 * Holds a shared flag telling whether the app is in the foreground.
 */
namespace BrivoNex.Models.Ingress
{
    public class GlobalVariables
    {
        public bool AppIsInForeground { get; set; }
    }
}
