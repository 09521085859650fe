/*
 * Reports income to analytics. It sends one event for each balance threshold crossed, then one
 * event with the income category and amount.
 */
using UnityEngine;

namespace Galtenor.Engine.Purchases
{
    public class PurchasesAnalytics
    {
        public PurchasesAnalytics(PurchasesManager purchasesManager)
        {

        }

		private static readonly int[] s_ReportThreshold = { 200, 500, 1000, 5000, 10000, 50000, 100000, 200000, 500000, 1000000 };


        public void TakeCategorizedIncome(string incomeCategory, int incomeMoneyAmount, int prevMoney, int newMoney)
		{
			// For example, going from 400 to 1200 reports 500 and 1000; a change that crosses no
			// threshold reports none.
			foreach (var threshold in s_ReportThreshold) 
            {
				if (prevMoney < threshold && newMoney >= threshold) 
                {
					Galtenor.Analytics.Logger.ReportEvent(incomeCategory, "IncomeThreshold", threshold.ToString());
				}
			}
			Galtenor.Analytics.Logger.ReportEvent("Money", "Cogbits.Income", incomeCategory, incomeMoneyAmount);
		}
    }
}
