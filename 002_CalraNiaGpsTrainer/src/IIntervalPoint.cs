using System;
using GeoFramework;
namespace CalraNia.GpsTrainer
{
	public delegate void LapsToGoEventHandler(int lapsToGo);
	/// <summary>
	/// Interface to prescribed (and made available) times and a counter of laps
	/// remaining.  Implementing the interface also transfers the responsibility for
	/// managing initial state, etc. onto the class.
	/// </summary>
	public interface IIntervalPoint
	{
		event LapsToGoEventHandler LapsToGoEvent;
		string PositionString{get;}
		Position TargetPosition{get; set;}
		Azimuth Direction {get;}
		DateTime InterpolatedDateTime{get;}
		Position InterpolatedPosition{get;}
		/// <summary>
		/// Used when starting from rest: the checkpoint times are reset to GPS time.
		/// </summary>
		void SetStandingStart();		//for starting at rest (TPs resets to GPS time)
		/// <summary>
		/// Called with each new fix, giving position, heading, speed, elapsed time and the time of the fix,
		/// so the implementer can decide whether the point has been reached.
		/// </summary>
		bool Approach(Position p, Azimuth d, Speed s, 
			TimeSpan et, System.DateTime curTime);
	}
}
