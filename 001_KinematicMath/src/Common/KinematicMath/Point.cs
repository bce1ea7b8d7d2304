/// Point class
/// Class that represents a point in the plane (having x,y coordinates)

namespace Belletro.Common.KinematicMath
{
    public class Point
    {
        float x, y; // internal parameters for x and y of a point

        //constructor --> Point with given x and y
        public Point(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        //public x var
        public float X
        {
            get
            {
                return x;
            }
        }

        //public y var
        public float Y
        {
            get
            {
                return y;
            }
        }
    }

}
