/*
 * Rates one risk before and after mitigation by looking up severity and probability in a 6×6
 * matrix. The matrix yields a level from 0 to 3, returned both as text and as a number. The
 * original and revised rating pairs go through the same two static lookups.
 */
using System;

namespace Launchpad.LIB.Models
{
    public class RiskAssessmentModel
    {
        /// <summary>
        /// Probability numbers rise with likelihood, with Frequent highest at 5, while Severity
        /// numbers rise as harm lessens, with Catastrophic lowest at 1; NotAssessed is 0 in both.
        /// </summary>
        public enum Probability
        {
            NotAssessed = 0,
            Frequent = 5,
            Occasional = 4,
            Remote = 3,
            Improbable = 2,
            ExtremelyImprobable = 1
        }

        public enum Severity
        {
            NotAssessed = 0,
            Catastrophic = 1,
            Hazardous = 2,
            Major = 3,
            Minor = 4,
            Negligible = 5
        }

        public string RiskDescription { get; set; }
        public Probability ProbabilityRating { get; set; }
        public Severity SeverityRating { get; set; }
        public string Mitigation { get; set; }
        
        public string RiskRating
        {
            get
            {
                string rating = "--";
                // Example: Occasional (4) with Hazardous (2) gives "4" plus the character at 64 +
                // 2, which is "B", so "4B". If either rating is NotAssessed the result stays "--".
                if ((int)ProbabilityRating > 0 && (int)SeverityRating > 0)
                    rating = ((int)ProbabilityRating).ToString() + System.Convert.ToChar(64 + (int)SeverityRating).ToString();
                return rating;
            }
        }
        public string RiskAssessment
        {
            get { return GetRiskAssessment(this.SeverityRating, this.ProbabilityRating); }
        }
        public int RiskCode
        {
            get { return GetRiskCode(this.SeverityRating, this.ProbabilityRating); }
        }

        public Probability RevisedProbabilityRating { get; set; }
        public Severity RevisedSeverityRating { get; set; }
        public string RevisedRiskRating
        {
            get
            {
                string rating = "--";
                if ((int)RevisedProbabilityRating > 0 && (int)RevisedSeverityRating > 0)
                    rating = ((int)RevisedProbabilityRating).ToString() + System.Convert.ToChar(64 + (int)RevisedSeverityRating).ToString();
                return rating;
            }
        }
        public string RevisedRiskAssessment
        {
            get { return GetRiskAssessment(this.RevisedSeverityRating, this.RevisedProbabilityRating); }
        }
        public int RevisedRiskCode
        {
            get { return GetRiskCode(this.RevisedSeverityRating, this.RevisedProbabilityRating); }
        }

        private static string GetRiskAssessment(Severity severityRating, Probability probabilityRating)
        {
            string[] assessments = new string[4] { "Not Assessed", "Acceptable", "Acceptable with mitigation", "Unacceptable" };
            int[,] riskMatrix = new int[6, 6]
            {
                {0, 0, 0, 0, 0, 0},
                {0, 1, 2, 3, 3, 3},
                {0, 1, 2, 2, 3, 3},
                {0, 1, 2, 2, 2, 3},
                {0, 1, 1, 2, 2, 2},
                {0, 1, 1, 1, 2, 2}
            };
            // Rows are severity and columns are probability, so both must lie in 0–5 or the lookup
            // throws. Hazardous with Occasional reads row 2, column 4, value 3, "Unacceptable",
            // and any NotAssessed rating lands in a zero row or column, "Not Assessed".
            int idx = riskMatrix[(int)severityRating, (int)probabilityRating];
            return assessments[idx];
        }

        private static int GetRiskCode(Severity severityRating, Probability probabilityRating)
        {
            // codes maps each level to itself, so the result is the matrix value, the same index
            // GetRiskAssessment uses for its text.
            int[] codes = new int[4] { 0, 1, 2, 3 };
            int[,] riskMatrix = new int[6, 6]
            {
                {0, 0, 0, 0, 0, 0},
                {0, 1, 2, 3, 3, 3},
                {0, 1, 2, 2, 3, 3},
                {0, 1, 2, 2, 2, 3},
                {0, 1, 1, 2, 2, 2},
                {0, 1, 1, 1, 2, 2}
            };
            int idx = riskMatrix[(int)severityRating, (int)probabilityRating];
            return codes[idx];
        }
    }
}
