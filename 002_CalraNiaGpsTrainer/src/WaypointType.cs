namespace CalraNia.GpsTrainer
{
	/// <summary>
	/// Summary description for WaypointType.
	/// </summary>
	public enum WaypointType {Arrive = 0, BearLeft, BearRight, TurnAround, TurnLeft, TurnRight, Reserved1, Reserved2, Reserved3, Reserved4, Reserved5, Start, Finish, StartInterval, FinishInterval, Continue, Summit, FeedZone, Announcement};

}
