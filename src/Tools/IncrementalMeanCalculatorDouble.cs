/*
 * Keeps a running arithmetic mean of doubles without storing the values: each AddValue call
 * updates the mean in place, Count reports how many were added, and the object converts implicitly
 * to its current mean.
 */
namespace Galtenor.Tools {
	public class IncrementalMeanCalculatorDouble {

		private double mean, count;
		private int iCount;
		private static readonly double increment = 1;
		private static readonly double zero = 0;

		public double Mean {
			get {
				return mean;
			}
		}

		public int Count {
			get {
				return iCount;
			}
		}

		public IncrementalMeanCalculatorDouble() { }

		public static IncrementalMeanCalculatorDouble Empty() {
			return new IncrementalMeanCalculatorDouble { count = zero, mean = zero };
		}

		public void AddValue(double val) {
			count += increment;
			iCount++;
			// Example: with a mean of 2 after two values, adding 5 gives 2 + (5 - 2) / 3 = 3.
			mean = mean + ((val - mean) / count);
		}

		public static implicit operator double(IncrementalMeanCalculatorDouble imc) {
			return imc.mean;
		}
	}
}
