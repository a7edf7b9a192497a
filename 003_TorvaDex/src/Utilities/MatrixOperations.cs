/*
 * Converts between two-dimensional arrays and flat arrays in row-major or column-major order. It
 * also reorders flat arrays from one order to the other, checks a flat array against a matrix, and
 * builds or slices three-dimensional int arrays. The storage policy enum picks the element order
 * in each of these. BuildUp3DMatrix fills each cell with its position in the chosen order, and
 * GetSliceOfMatrix reads in that same order, so a slice at z comes out as a run of consecutive
 * numbers.
 */
using System;

namespace TorvaDex.Utilities
{
    public static class MatrixOperations
    {
        public enum MatrixStoragePolicy
        {
            RowMajor,
            ColumnMajor
        }

        /// <summary>
        /// .NET lays out rectangular arrays row by row, so copying the raw bytes with
        /// Buffer.BlockCopy yields row-major order. BlockCopy accepts only arrays of primitive
        /// element types and throws ArgumentException otherwise.
        /// </summary>
        private static T[] UnfoldMatrixToArrayRowMajor<T>(T[,] matrix)
        {
            var array = new T[matrix.Length];
            int sizeOfStructure = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            Buffer.BlockCopy(matrix, 0, array, 0, matrix.Length * sizeOfStructure);
            return array;
        }

        private static T[] UnfoldMatrixToArrayColumnMajor<T>(T[,] matrix)
        {
            T[] array = new T[matrix.Length];
            int sizeOfStructure = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));

            // l is where the current column starts in the output and grows by the row count after
            // each column; a 2x3 matrix comes out as [0,0],[1,0],[0,1],[1,1],[0,2],[1,2].
            int l = 0;
            for (int j = 0; j <= matrix.GetUpperBound(1); j++)
            {
                for (int k = 0; k <= matrix.GetUpperBound(0); k++)
                {
                    array[l + k] = matrix[k, j];
                }

                l = l + matrix.GetUpperBound(0) + 1;
            }

            return array;
        }

        public static T[] UnfoldMatrixToArray<T>(T[,] matrix, MatrixStoragePolicy storagePolicy)
        {
            // Any policy other than RowMajor takes the column-major path.
            if (storagePolicy == MatrixStoragePolicy.RowMajor)
            {
                return UnfoldMatrixToArrayRowMajor(matrix);
            }

            return UnfoldMatrixToArrayColumnMajor(matrix);
        }

        public static T[] ReshapeArrayTo<T>(int rows, int cols, T[] array, MatrixOperations.MatrixStoragePolicy storagePolicy)
        {
            T[] reshapedArray = new T[array.Length];

            // The policy names the target order, and the input is taken to be in the other order;
            // array.Length should equal rows times cols. With rows 2, cols 3 and input a b c d e f
            // read as columns (a,b),(c,d),(e,f), RowMajor gives a c e b d f. ColumnMajor reads
            // rows (a,b,c),(d,e,f) and gives a d b e c f.
            if (storagePolicy == MatrixStoragePolicy.RowMajor)
            {
                int z = 0;
                int offset = -1;
                for (int i = 0; i < array.Length; i++)
                {
                    // Each group of rows elements is one source column: offset is that column's
                    // index, and z steps by cols to the next output row.
                    if (i % rows == 0)
                    {
                        z = 0;
                        offset = i / rows;
                    }

                    reshapedArray[offset + z] = array[i];
                    z = z + cols;
                }
            }
            else
            {
                int x = 0;
                int offset = -1;
                for (int i = 0; i < array.Length; i++)
                {
                    // Each group of cols elements is one source row: offset is that row's index,
                    // and x steps by rows to the next output column.
                    if (i % cols == 0)
                    {
                        x = 0;
                        offset = i / cols;
                    }

                    reshapedArray[offset + x] = array[i];
                    x = x + rows;
                }
            }

            return reshapedArray;
        }

        public static bool CompareMatrixWithUnfoldedArrayRowMajor<T>(T[,] matrix, T[] array)
        {
            if (matrix.Length != array.Length)
            {
                return false;
            }

            // offset is where row i starts in the array and advances by the column count; Equals
            // compares element values, so for reference types the result depends on their Equals.
            int offset = 0;
            for (int i = 0; i <= matrix.GetUpperBound(0); i++)
            {
                for (int j = 0; j <= matrix.GetUpperBound(1); j++)
                {
                    if (!matrix[i, j].Equals(array[offset + j]))
                    {
                        return false;
                    }
                }

                offset = offset + matrix.GetUpperBound(1) + 1;
            }

            return true;
        }

        public static bool CompareMatrixWithUnfoldedArrayColumnMajor<T>(T[,] matrix, T[] array)
        {
            if (matrix.Length != array.Length)
            {
                return false;
            }

            // Walks the matrix column by column, and offset advances by the row count, matching
            // the column-major unfold.
            int offset = 0;
            for (int i = 0; i <= matrix.GetUpperBound(1); i++)
            {
                for (int j = 0; j <= matrix.GetUpperBound(0); j++)
                {
                    if (!matrix[j, i].Equals(array[offset + j]))
                    {
                        return false;
                    }
                }

                offset = offset + matrix.GetUpperBound(0) + 1;
            }

            return true;
        }

        public static int[,,] BuildUp3DMatrix(int x, int y, int z, MatrixStoragePolicy policy)
        {
            int[,,] matrix = new int[x, y, z];

            // Values run from 0 to x*y*z-1 in fill order. For a 2x3x1 matrix, RowMajor sets
            // [0,0]=0,[0,1]=1,[0,2]=2,[1,0]=3, while ColumnMajor sets [0,0]=0,[1,0]=1,[0,1]=2.
            int currentValue = 0;
            if (policy == MatrixStoragePolicy.RowMajor)
            {
                // The third index is outermost in both orders, so each z slice holds one
                // contiguous block of x*y values.
                for (int k = 0; k < z; k++)
                {
                    for (int i = 0; i < x; i++)
                    {
                        for (int j = 0; j < y; j++)
                        {
                            matrix[i, j, k] = currentValue;
                            currentValue++;
                        }
                    }
                }
            }
            else // Column Major
            {
                for (int k = 0; k < z; k++)
                {
                    for (int j = 0; j < y; j++)
                    {
                        for (int i = 0; i < x; i++)
                        {
                            matrix[i, j, k] = currentValue;
                            currentValue++;
                        }
                    }
                }
            }

            return matrix;
        }

        public static T[] GetSliceOfMatrix<T>(T[,,] matrix, int z, MatrixStoragePolicy policy)
        {
            int sizeX = matrix.GetLength(0);
            int sizeY = matrix.GetLength(1);
            // z must be a valid third index; the result has x*y elements in the order the policy
            // gives.
            T[] submatrix = new T[sizeX * sizeY];

            int index = 0;
            if (policy == MatrixStoragePolicy.RowMajor)
            {
                for (int i = 0; i < sizeX; i++)
                {
                    for (int j = 0; j < sizeY; j++)
                    {
                        submatrix[index] = matrix[i, j, z];
                        index++;
                    }
                }
            }
            else
            {
                for (int j = 0; j < sizeY; j++)
                {
                    for (int i = 0; i < sizeX; i++)
                    {
                        submatrix[index] = matrix[i, j, z];
                        index++;
                    }
                }
            }

            return submatrix;
        }

        /// <summary>
        /// Returns the y values at first index rowNumber and third index z, that is row rowNumber
        /// of slice z; an index out of range throws IndexOutOfRangeException.
        /// </summary>
        public static T[] GetRowOfMatrix<T>(T[,,] matrix, int rowNumber, int z)
        {
            int sizeY = matrix.GetLength(1);
            T[] submatrix = new T[sizeY];

            for (int i = 0; i < sizeY; i++)
            {
                submatrix[i] = matrix[rowNumber, i, z];
            }

            return submatrix;
        }
    }
}
