/*
 * Solves the square minimum-cost assignment. loadMatrix must run first and copies an
 * order-by-order int matrix into long costs. RunMunkres then adds rows one at a time. For each row
 * it grows a shortest path over reduced costs (cost minus u minus v) until it reaches a free
 * column, then shifts assignments back along that path. The total work is cubic in order.
 */
using System;
using System.Collections.Generic;

namespace Libs
{
    /// <summary>
    /// Hungarian (Kuhn-Munkres) minimum-cost assignment over a square cost matrix, solved with row
    /// and column potentials and shortest augmenting paths.
    /// </summary>
    public class Munkres
    {
        private long[,] cost;
        private int order;

        public void loadMatrix(int[,] matrix, int order)
        {
            this.order = order;
            // Costs are widened to long so that potentials and deltas built from int costs cannot
            // overflow. Only the top-left order-by-order block of a larger matrix is read.
            cost = new long[order, order];
            for (int i = 0; i < order; i++)
                for (int j = 0; j < order; j++)
                    cost[i, j] = matrix[i, j];
        }

        /// <summary>
        /// One (row, column) pair per row, in row order, with the smallest total cost.
        /// </summary>
        public List<Tuple<int, int>> RunMunkres()
        {
            int n = order;
            // 1-based arrays: rowOfCol[j] is the row assigned to column j, 0 for none.
            long[] u = new long[n + 1], v = new long[n + 1];
            int[] rowOfCol = new int[n + 1], way = new int[n + 1];
            for (int i = 1; i <= n; i++)
            {
                // Column 0 is a virtual column that holds the row being inserted; every augmenting
                // path starts there.
                rowOfCol[0] = i;
                int j0 = 0;
                long[] minv = new long[n + 1];
                bool[] used = new bool[n + 1];
                for (int j = 0; j <= n; j++)
                    minv[j] = long.MaxValue;
                do
                {
                    used[j0] = true;
                    int i0 = rowOfCol[j0], j1 = 0;
                    // delta ends as the smallest reduced cost from the tree to any column not yet
                    // reached, and j1 is that column.
                    long delta = long.MaxValue;
                    for (int j = 1; j <= n; j++)
                    {
                        if (used[j])
                            continue;
                        long cur = cost[i0 - 1, j - 1] - u[i0] - v[j];
                        if (cur < minv[j])
                        {
                            minv[j] = cur;
                            way[j] = j0;
                        }
                        if (minv[j] < delta)
                        {
                            delta = minv[j];
                            j1 = j;
                        }
                    }
                    // Rows and columns already in the tree shift by delta, so their tight edges
                    // stay at zero reduced cost. Columns outside the tree lower their minv by the
                    // same amount.
                    for (int j = 0; j <= n; j++)
                    {
                        if (used[j])
                        {
                            u[rowOfCol[j]] += delta;
                            v[j] -= delta;
                        }
                        else
                        {
                            minv[j] -= delta;
                        }
                    }
                    j0 = j1;
                } while (rowOfCol[j0] != 0);
                // Walks back through way, moving each column's row one step along the path. This
                // frees column 0 and gives the new row a column.
                do
                {
                    int j1 = way[j0];
                    rowOfCol[j0] = rowOfCol[j1];
                    j0 = j1;
                } while (j0 != 0);
            }

            // Converts the 1-based rowOfCol into 0-based pairs. For costs [[4,1],[2,3]] the result
            // is (0,1),(1,0) with total 3, not 4+3=7. Order 0 gives an empty list.
            int[] colOfRow = new int[n];
            for (int j = 1; j <= n; j++)
                colOfRow[rowOfCol[j] - 1] = j - 1;
            List<Tuple<int, int>> result = new List<Tuple<int, int>>();
            for (int i = 0; i < n; i++)
                result.Add(new Tuple<int, int>(i, colOfRow[i]));
            return result;
        }
    }
}
