/*
 * Holds a sport category's integer key and name, and builds three strings from the name by adding
 * Speed, Units and Laps, which are rebuilt whenever the name is set.
 */
using System.Windows.Forms;

namespace CalraNia.GpsTrainer
{
    public class CourseCategory
    {
        private int key;
        private string name;

        /// <summary>
        /// The constructor always sets Name, which replaces these three starting values.
        /// </summary>
        private string speed = "OtherSpeed";
        private string units = "OtherUnits";
        private string laps = "OtherLaps";

        public CourseCategory(int key, string name)
        {
            Key = key;
            Name = name;
        }

        public static CourseCategory Default
        {
            get
            {
                // Looks up the category for Globals.DefaultSport in the root's collection on each
                // access; nothing is cached here.
                return RootClass.Root.CourseCategories.Find(Globals.DefaultSport);
            }
        }

        public int Key
        {
            get { return key; }
            set { key = value; }
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                // For example, the name Running gives RunningSpeed, RunningUnits and RunningLaps;
                // a null name gives just the bare suffixes.
                speed = value + "Speed";
                units = value + "Units";
                laps = value + "Laps";
            }
        }

        public string Speed
        {
            get { return speed; }
        }

        public string Units
        {
            get { return units; }
        }

        public string Laps
        {
            get { return laps; }
        }
    }
}
