using System;
using System.Collections.Generic;
using System.Linq;

namespace Libs
{
	public static class UtilsStatistics
	{
		/// <summary>
		/// Sample standard deviation (n-1). data is enumerated three times, so it must give the
		/// same items on each pass. Fewer than two items gives NaN.
		/// </summary>
		public static double ListStdev<TSource>(IEnumerable<TSource> data) where TSource : struct
		{
			double num = 0.0;
			double num2 = 0.0;
			foreach (TSource tsource in data)
			{
				double num3;
				try
				{
					num3 = Convert.ToDouble(tsource);
				}
				catch (Exception innerException)
				{
					throw new Exception("TSource data type isn't supported, cannot convert to Double", innerException);
				}
				num += num3;
				num2 += num3 * num3;
			}
			double x = (num2 - num * num / (double)data.Count<TSource>()) * (1.0 / (double)(data.Count<TSource>() - 1));
			return Math.Sqrt(x);
		}

		/// <summary>
		/// A zero item adds infinity to the sum, so the result is 0. An empty input gives NaN.
		/// </summary>
		public static double GetHarmonicAvg<TSource>(IEnumerable<TSource> diffList) where TSource : struct
		{
			int num = diffList.Count<TSource>();
			double num2 = 0.0;
			foreach (TSource tsource in diffList)
			{
				double num3;
				try
				{
					num3 = Convert.ToDouble(tsource);
				}
				catch (Exception innerException)
				{
					throw new Exception("TSource data type isn't supported, cannot convert to Double", innerException);
				}
				num2 += 1.0 / num3;
			}
			return (double)num / num2;
		}

		/// <summary>
		/// An empty input gives NaN.
		/// </summary>
		public static double GetArithmeticAvg<TSource>(IEnumerable<TSource> diffList) where TSource : struct
		{
			int num = diffList.Count<TSource>();
			double num2 = 0.0;
			foreach (TSource tsource in diffList)
			{
				double num3;
				try
				{
					num3 = Convert.ToDouble(tsource);
				}
				catch (Exception innerException)
				{
					throw new Exception("TSource data type isn't supported, cannot convert to Double", innerException);
				}
				num2 += num3;
			}
			return num2 / (double)num;
		}

		/// <summary>
		/// Turns profit into cost by subtracting each entry from the largest, so the largest
		/// becomes 0. With max 9, 9 becomes 0 and 2 becomes 7. This overwrites the caller's matrix.
		/// The running max starts at 0, so all-negative input uses 0.
		/// </summary>
		public static List<Tuple<int, int>> MaxAssignment(int[,] assignmentMat, int order)
		{
			Munkres munkres = new Munkres();
			int num = 0;
			for (int i = 0; i < order; i++)
			{
				for (int j = 0; j < order; j++)
				{
					if (num < assignmentMat[i, j])
					{
						num = assignmentMat[i, j];
					}
				}
			}
			for (int k = 0; k < order; k++)
			{
				for (int l = 0; l < order; l++)
				{
					assignmentMat[k, l] = num - assignmentMat[k, l];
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
		/// A row is squared only when it has exactly one zero left that is neither squared nor
		/// crossed. The other zeros in that column are crossed, and a cell may be crossed more than
		/// once.
		/// </summary>
		private static void EvalMatrixLines(int[][] mat, int order, List<int> rowsToAnalize, ref List<Tuple<int, int>> square, ref List<Tuple<int, int>> cross)
		{
			foreach (int num in rowsToAnalize)
			{
				List<int> list = new List<int>();
				for (int i = 0; i < order; i++)
				{
					if (mat[num][i] == 0 && !square.Contains(new Tuple<int, int>(num, i)) && !cross.Contains(new Tuple<int, int>(num, i)))
					{
						list.Add(i);
					}
				}
				if (list.Count == 1)
				{
					square.Add(new Tuple<int, int>(num, list[0]));
					for (int j = 0; j < order; j++)
					{
						if (j != num)
						{
							if (mat[j][list[0]] == 0)
							{
								cross.Add(new Tuple<int, int>(j, list[0]));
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
			List<int> rowsToAnalize = UtilsStatistics.FormulateListFromOrder(order);
			UtilsStatistics.EvalMatrixLines(mat, order, rowsToAnalize, ref square, ref cross);
			List<int> reEvalLines = UtilsStatistics.GetReEvalLines(square, cross);
			UtilsStatistics.EvalMatrixLines(mat, order, reEvalLines, ref square, ref cross);
			List<int> list = UtilsStatistics.FormulateListFromOrder(order);
			return false;
		}

		/// <summary>
		/// Rows that hold a crossed cell but no square. A row appears once for each of its crossed
		/// cells.
		/// </summary>
		private static List<int> GetReEvalLines(List<Tuple<int, int>> square, List<Tuple<int, int>> cross)
		{
			List<int> list = new List<int>();
			foreach (Tuple<int, int> tuple in cross)
			{
				bool flag = true;
				foreach (Tuple<int, int> tuple2 in square)
				{
					if (tuple.Item1 == tuple2.Item1)
					{
						flag = false;
					}
				}
				if (flag)
				{
					list.Add(tuple.Item1);
				}
			}
			return list;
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
