/*
 * Holds one setting, IsCHsEnabled, stored as a string, not bool.
 */
namespace CommonModule
{
    public class Scope
    {

        public string IsCHsEnabled { get; set; }
    }
}
