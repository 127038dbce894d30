using System;
using System.Windows.Forms ;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// A class that represents a user of the application.
	/// </summary>
	public class User
	{
        /// <summary>
        /// Starts a user with empty strings, the current time as birth date, male, and category key
        /// -1.
        /// </summary>
        public User () : this ("","","","","","","","",System.DateTime.Now, true, -1) 
		{
             races = new RaceList();
        }

        public User (string login, string password, string firstName, string lastName,
            string street, string city, string state, string email, 
            DateTime birthDate, bool isMale, int racingCategoryKey)
        {
            // Login is set through its property so the length limit also applies to logins passed
            // in here.
            Login = login ;
            Password = password;
            FirstName = firstName ;
            LastName = lastName;
            Street = street;
            City = city ;
            State = state ;
            Email = email ;
            BirthDate = birthDate ;
            IsMale = isMale ;
            RacingCategoryKey = racingCategoryKey ;
            races = new RaceList();
        }

		/// <summary>
		/// Overrides the Object class's Equals method.  Two users are equal
		/// if their login, password, birth date, gender and racing category match.
		/// </summary>
		public override bool Equals( object obj )
		{
			if ( obj == null ) return false ;
			else
			{
                // A non-User object becomes null here, and Equals(User) then returns false.
                User user = obj as User;
                return Equals(user);
			}
		}

        /// <summary>
        /// A method that checks to see if another user is equal to this one.
        /// </summary>
        public bool Equals(User u)
        {
            // does not equal if the object is null;
            if (u == null) return false;

            // Birth dates count as equal when they differ by less than 100000 ticks, which is 10
            // ms, so the same date read back from storage can still match.
            if (Login == u.login &&
                Password == u.Password && 
                (Math.Abs(BirthDate.Subtract(u.BirthDate).Ticks) < 100000) &&
                IsMale == u.IsMale &&
                RacingCategory == u.RacingCategory &&
                RacingCategoryKey == u.RacingCategoryKey)
            {
                    return true;
            }

            return false;
        }

		/// <summary>
		/// An overridden version of the Object class's GetHashCode method.
		/// It returns the hash code of the Login property.
		/// </summary>
		public override int GetHashCode()
		{
			// Login is part of equality, so users that compare equal always share this hash code.
			return Login.GetHashCode() ;
		}

		/// <summary>
		/// Private attributes of the User class.
		/// </summary>
        private string login;
		private string password ;
        private string firstName;
        private string lastName;
        private string street;
        private string city;
        private string state;
        private string email;
		private DateTime birthDate ;
		private bool male ;
        private bool isActive;
        private string racingCategory;
        private int racingCategoryKey;
        private RaceList races;

        /// <summary>
        /// "M" when IsMale is true, otherwise "F".
        /// </summary>
        public string Gender
        {
            get
            {
                if (IsMale) return "M";
                else return "F";
            }
        }

        public int RacingCategoryKey
        {
            get { return racingCategoryKey;}
            set { racingCategoryKey = value;}
        }

        public string Login
        {
            get
            {
                return login;
            }

            set
            {
                // truncate logins longer than the maximum length.
                if (value == null) login = null;
                else if (value.Length > DataLayer.MaxLoginLength)
                {
                    // A login longer than the limit keeps only its first DataLayer.MaxLoginLength
                    // characters, so two logins that differ only past the limit become the same
                    // login.
                    login = value.Substring(0, DataLayer.MaxLoginLength);
                } 
                else login = value;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }


            set
            {
                password = value ;
            }

        }

        public RaceList Races
        {
            get { return races; }
        }

        /// <summary>
        /// Date of birth.
        /// </summary>
        public DateTime BirthDate
        {
            get { return birthDate; }
            set { birthDate = value; }
        }

        public string RacingCategory
        {
            get
            {
                if (racingCategory == null)
                {
                    try
                    {
                        // The name is looked up once and cached, so later changes to
                        // RacingCategoryKey do not change what this returns.
                        racingCategory = RootClass.Root.RacingCategories[racingCategoryKey].Name;
                    }
                    catch (Exception)
                    {
                        // Any lookup failure, such as a key with no category, yields "None"
                        // instead of an exception.
                        racingCategory = "None";
                    }
                }
                return racingCategory;
            }
        }

        /// <summary>
        /// The user's first name.
        /// </summary>
        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }

        /// <summary>
        /// The user's last name.
        /// </summary>
        public string LastName
        {
            get { return lastName; }
            set { lastName = value; }
        }

        /// <summary>
        /// The street address for the user's residence.
        /// </summary>
        public string Street
        {
            get { return street; }
            set { street = value; }
        }

        /// <summary>
        /// The city the user lives in.
        /// </summary>
        public string City
        {
            get { return city; }
            set { city = value; }
        }

        /// <summary>
        /// The state the user lives in.
        /// </summary>
        public string State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// Email address for the user.
        /// </summary>
        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        /// <summary>
        /// Readonly property that returns the users age.
        /// </summary>
        public int Age
        {
            get
            {
                TimeSpan age = DateTime.Now.Subtract(birthDate);
                // Whole years count as 365 days and the remainder is dropped, so 7304 days gives
                // 20.
                return age.Days / 365;
            }
        }


        /// <summary>
        /// True if the user is male.
        /// </summary>
        public bool IsMale
        {
            get { return male; }
            set { male = value; }
        }

        /// <summary>
        /// True if the user is still active.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }
	}

    /// <summary>
    /// A racing category, identified by Key, that users refer to through RacingCategoryKey.
    /// </summary>
    public class RacingCategory
    {
        private int key;
        private string name;
        private bool isMale;

        public int Key 
        {
            get { return key; }
            set { key = value; }
        }

        public string Name
        {
            // The stored name keeps any padding; only the value read back is trimmed.
            get { return name.Trim(); }
            set { name = value; }
        }

        public bool IsMale
        {
            get { return isMale; }
            set { isMale = value; }
        }
    }
}
