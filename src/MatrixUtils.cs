using System.Collections.Generic;

public static class MatrixUtils
{
    /// <summary>
    /// Returns a new matrix, row first: a 2 x 3 input gives a 3 x 2 output whose first row is the
    /// input's first column read from the bottom up.
    /// </summary>
    public static List<List<bool>> RotateMatrix90Clockwise(List<List<bool>> matrix)
    {
        List<List<bool>> rotated = new List<List<bool>>();
        int rows = matrix.Count;
        int columns = rows > 0 ? matrix[0].Count : 0;

        for (int column = 0; column < columns; column++)
        {
            List<bool> newRow = new List<bool>();
            for (int row = rows - 1; row >= 0; row--)
            {
                newRow.Add(matrix[row][column]);
            }
            rotated.Add(newRow);
        }

        return rotated;
    }
}
