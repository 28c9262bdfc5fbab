/*
 * Holds a Trigger flag with FormName and Cateory strings as public fields.
 */
namespace KBWindowsApp
{
    public class RefreshTrigger
    {
        public  bool Trigger;
        public string FormName;
        public string Cateory;

        /// <summary>
        /// Sets nothing, so Trigger starts false and both strings null.
        /// </summary>
        public RefreshTrigger()
        {
        }
    }
}
