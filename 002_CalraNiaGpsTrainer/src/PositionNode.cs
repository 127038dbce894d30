using System;

using GeoFramework;

namespace CalraNia.GpsTrainer
{
    /// <summary>
    /// Class storing the position & timestamp of a position.
    /// </summary>
    public class PositionNode
    {
        /// <summary>
        /// Holds a position and its timestamp. Neither is validated, and each can be set
        /// independently.
        /// </summary>
        private Position position;
        public Position Position
        {
            get { return position; }
            set { position = value; }
        }

        private DateTime timestamp;
        public DateTime Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }
    }
}
