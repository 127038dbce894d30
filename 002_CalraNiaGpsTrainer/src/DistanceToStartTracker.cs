using System;
using GeoFramework; // Distance

namespace CalraNia.GpsTrainer
{
	//////////////////////////////////////////////////////////////////
	// <summary>
	// This class handles the distance-to-start tracking
	// used by the "Beep mode".
	// </summary>
	//
    public class DistanceToStartTracker
    {
		public void Reset( String pMode, Distance pdEvery, Distance pdFor )
		{
			mode      = pMode;
			dEvery    = pdEvery;
			dFor      = pdFor;
			distanceToStartCountingDown.Reset( dEvery );
			distanceToStartCountingUp  .Reset( dEvery );
		}

		private String mode    = "Off";
		private Distance           dEvery;
		private Distance           dFor;

		private DistanceTracker distanceToStartCountingDown;

		private DistanceTracker distanceToStartCountingUp  ;

		public DistanceToStartTracker( String pMode, Distance pdEvery, Distance pdFor  )
		{
			mode        = pMode;
			dEvery      = pdEvery;
			dFor        = pdFor;
			// One tracker counts down and one counts up (the flag), so a beep can come whether the
			// runner moves toward or away from the start.
			distanceToStartCountingDown = new DistanceTracker( dEvery, false );
			distanceToStartCountingUp   = new DistanceTracker( dEvery, true );
		}

		/// <summary>
		/// Checks the current distance to the start and tells whether a beep is due.
		/// No beeps are given within 50 meters of the start or beyond the
		/// "For" distance. Within 500 meters the step is reduced to 100 meters.
		/// </summary>
		/// <param name="d">The current distance to the start.</param>
		/// <returns>Boolean indicating if we should beep</returns>
        public bool Update( Distance d )
        {
			// Any mode other than "Off" enables beeping; the comparison is exact and
			// case-sensitive.
			if ( mode == "Off" ) return false;

			if ( d.IsLessThanOrEqualTo( Distance.FromMeters( 50 ) ) ) return false;

			// Outside the beep range, nothing to do.
			if ( d.IsGreaterThan( dFor.Add( Distance.FromMeters( 10 ) ) ) ) return false;

			// Close to the start, count in smaller steps.
			if ( d.IsLessThanOrEqualTo( Distance.FromMeters( 500 ) ) &&
				dEvery.IsGreaterThan( Distance.FromMeters( 100 ) ) )
			{
				// dEvery is lowered for good here; only Reset or the constructor raises it again,
				// so later steps stay at 100 meters even after moving back beyond 500.
				dEvery = Distance.FromMeters( 100 );
				distanceToStartCountingDown      .Reset( Distance.FromMeters( 100 ) );
				distanceToStartCountingUp        .Reset( Distance.FromMeters( 100 ) );
			}

			// Both trackers are fed the distance in dEvery's units, so step comparisons are made
			// in a single unit.
			bool b = distanceToStartCountingDown.Update( d.ToUnitType( dEvery.Units ) );
            if ( b )
            {
				// After a beep from one tracker the other is reset, so the same step is not
				// reported twice when direction changes.
				distanceToStartCountingUp.Reset( dEvery );
				return b;
			}
			b = distanceToStartCountingUp.Update( d.ToUnitType( dEvery.Units ) );
			if ( b ) distanceToStartCountingDown.Reset( dEvery );
			return b;
		}
	}

}
