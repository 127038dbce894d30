using System;
using System.Collections.Generic;

namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Users keyed by login.
	/// </summary>
	public class UserDictionary : Dictionary<string, User>
	{
		/// <summary>
		/// A login already present throws, just as Dictionary.Add does.
		/// </summary>
		public void Add(User u)
		{
			Add(u.Login, u);
		}
	}
}
