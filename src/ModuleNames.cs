/*
 * Holds a module's integer identifier and title as mutable properties whose setters store values
 * unchecked.
 */
namespace Phoneword
{
    public class ModuleNames
    {
        private int id;
        private string title;

        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// Backed by title, which stays null until assigned.
        /// </summary>
        public string ModuleTitle
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }
    }
}
