/// Matrix3 class
/// Class that represents a 3x3 matrix (row, column), e.g. a rotation matrix

namespace Belletro.Common.KinematicMath
{
    public class Matrix3
    {
        float[,] values; // internal parameters [row, column]

        //constructor --> identity Matrix3
        public Matrix3()
        {
            this.values = new float[3, 3] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
        }

        /// <summary>
        /// SetAt --> sets one element
        /// param --> row, column (0..2) and the value
        /// return --> void
        /// </summary>
        public void SetAt(int row, int col, float value)
        {
            this.values[row, col] = value;
        }

        /// <summary>
        /// GetAt --> reads one element
        /// param --> row, column (0..2)
        /// return --> the value
        /// </summary>
        public float GetAt(int row, int col)
        {
            return this.values[row, col];
        }

        /// <summary>
        /// Transpose --> transposes the matrix in place
        /// param --> void
        /// return --> void
        /// </summary>
        public void Transpose()
        {
            for (int row = 0; row < 3; row++)
            {
                for (int col = row + 1; col < 3; col++)
                {
                    float tmp = this.values[row, col];
                    this.values[row, col] = this.values[col, row];
                    this.values[col, row] = tmp;
                }
            }
        }
    }

}
