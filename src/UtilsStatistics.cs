using System;
using System.Collections.Generic;
using System.Linq;

namespace Libs
{
	public static class UtilsStatistics
	{
		/// <summary>
		/// Uses the one-pass form (sumOfSquares - sum²/n) / (n - 1). For example, 2, 4, 6 gives (56
		/// - 48) / 2 = 4, so the result is 2. Fewer than two items yield NaN.
		/// </summary>
		public static double ListStdev<TSource>(IEnumerable<TSource> data) where TSource : struct
		{
			double sum = 0.0;
			double sumOfSquares = 0.0;
			foreach (TSource item in data)
			{
				double value;
				try
				{
					value = Convert.ToDouble(item);
				}
				catch (Exception innerException)
				{
					throw new Exception("TSource data type isn't supported, cannot convert to Double", innerException);
				}
				sum += value;
				sumOfSquares += value * value;
			}
			double variance = (sumOfSquares - sum * sum / data.Count()) * (1.0 / (data.Count() - 1));
			return Math.Sqrt(variance);
		}

		/// <summary>
		/// Divides the count by the sum of reciprocals: 1, 2, 4 gives 3 / 1.75 ≈ 1.71. A zero item
		/// makes the sum infinite and the result 0.
		/// </summary>
		public static double GetHarmonicAvg<TSource>(IEnumerable<TSource> diffList) where TSource : struct
		{
			int count = diffList.Count();
			double sum = 0.0;
			foreach (TSource item in diffList)
			{
				double value;
				try
				{
					value = Convert.ToDouble(item);
				}
				catch (Exception innerException)
				{
					throw new Exception("TSource data type isn't supported, cannot convert to Double", innerException);
				}
				sum += 1.0 / value;
			}
			return count / sum;
		}

		/// <summary>
		/// An empty sequence gives NaN, since 0.0 / 0 is a double division.
		/// </summary>
		public static double GetArithmeticAvg<TSource>(IEnumerable<TSource> diffList) where TSource : struct
		{
			int count = diffList.Count();
			double sum = 0.0;
			foreach (TSource item in diffList)
			{
				double value;
				try
				{
					value = Convert.ToDouble(item);
				}
				catch (Exception innerException)
				{
					throw new Exception("TSource data type isn't supported, cannot convert to Double", innerException);
				}
				sum += value;
			}
			return sum / count;
		}

		/// <summary>
		/// Reverses the ordering by replacing each entry with max - entry, so the largest entry
		/// becomes 0; for example, a row 3, 7, 5 becomes 4, 0, 2. The caller's array is overwritten
		/// in place. Because max starts at 0, an all-negative matrix is simply negated.
		/// </summary>
		public static List<Tuple<int, int>> MaxAssignment(int[,] assignmentMat, int order)
		{
			Munkres munkres = new Munkres();
			int max = 0;
			for (int i = 0; i < order; i++)
			{
				for (int j = 0; j < order; j++)
				{
					if (max < assignmentMat[i, j])
					{
						max = assignmentMat[i, j];
					}
				}
			}
			for (int k = 0; k < order; k++)
			{
				for (int l = 0; l < order; l++)
				{
					assignmentMat[k, l] = max - assignmentMat[k, l];
				}
			}
			munkres.loadMatrix(assignmentMat, order);
			return munkres.RunMunkres();
		}

		public static List<Tuple<int, int>> MinimumAssignment(int[,] assignmentMat, int order)
		{
			Munkres munkres = new Munkres();
			munkres.loadMatrix(assignmentMat, order);
			return munkres.RunMunkres();
		}

		/// <summary>
		/// For each listed row, if exactly one zero is neither squared nor crossed, that zero is
		/// squared and every other zero in its column is crossed. Rows with no free zero or several
		/// free zeros are left unchanged.
		/// </summary>
		private static void EvalMatrixLines(int[][] mat, int order, List<int> rowsToAnalyze, ref List<Tuple<int, int>> square, ref List<Tuple<int, int>> cross)
		{
			foreach (int row in rowsToAnalyze)
			{
				List<int> freeZeros = new List<int>();
				for (int i = 0; i < order; i++)
				{
					if (mat[row][i] == 0 && !square.Contains(new Tuple<int, int>(row, i)) && !cross.Contains(new Tuple<int, int>(row, i)))
					{
						freeZeros.Add(i);
					}
				}
				if (freeZeros.Count == 1)
				{
					square.Add(new Tuple<int, int>(row, freeZeros[0]));
					for (int j = 0; j < order; j++)
					{
						if (j != row)
						{
							if (mat[j][freeZeros[0]] == 0)
							{
								cross.Add(new Tuple<int, int>(j, freeZeros[0]));
							}
						}
					}
				}
			}
		}

		private static bool CheckOptimalAssignment(int[][] mat, int order)
		{
			List<Tuple<int, int>> square = new List<Tuple<int, int>>();
			List<Tuple<int, int>> cross = new List<Tuple<int, int>>();
			List<int> rowsToAnalyze = UtilsStatistics.FormulateListFromOrder(order);
			UtilsStatistics.EvalMatrixLines(mat, order, rowsToAnalyze, ref square, ref cross);
			List<int> reEvalLines = UtilsStatistics.GetReEvalLines(square, cross);
			UtilsStatistics.EvalMatrixLines(mat, order, reEvalLines, ref square, ref cross);
			List<int> list = UtilsStatistics.FormulateListFromOrder(order);
			return false;
		}

		/// <summary>
		/// Collects the row of each crossed cell whose row holds no squared cell, once per crossed
		/// cell, so a row can repeat.
		/// </summary>
		private static List<int> GetReEvalLines(List<Tuple<int, int>> square, List<Tuple<int, int>> cross)
		{
			List<int> rows = new List<int>();
			foreach (Tuple<int, int> crossed in cross)
			{
				bool hasNoSquare = true;
				foreach (Tuple<int, int> squared in square)
				{
					if (crossed.Item1 == squared.Item1)
					{
						hasNoSquare = false;
					}
				}
				if (hasNoSquare)
				{
					rows.Add(crossed.Item1);
				}
			}
			return rows;
		}

		private static List<int> FormulateListFromOrder(int order)
		{
			List<int> list = new List<int>();
			for (int i = 0; i < order; i++)
			{
				list.Add(i);
			}
			return list;
		}
	}
}
