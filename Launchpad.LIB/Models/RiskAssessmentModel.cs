using System;

namespace Launchpad.LIB.Models
{
    public class RiskAssessmentModel
    {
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
                string rr = "--";
                if ((int)ProbabilityRating > 0 && (int)SeverityRating > 0)
                    rr = ((int)ProbabilityRating).ToString() + System.Convert.ToChar(64 + (int)SeverityRating).ToString();
                return rr;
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
                string rr = "--";
                if ((int)RevisedProbabilityRating > 0 && (int)RevisedSeverityRating > 0)
                    rr = ((int)RevisedProbabilityRating).ToString() + System.Convert.ToChar(64 + (int)RevisedSeverityRating).ToString();
                return rr;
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
            string[] a = new string[4] { "Not Assessed", "Acceptable", "Acceptable with mitigation", "Unacceptable" };
            int[,] b = new int[6, 6]
            {
                {0, 0, 0, 0, 0, 0},
                {0, 1, 2, 3, 3, 3},
                {0, 1, 2, 2, 3, 3},
                {0, 1, 2, 2, 2, 3},
                {0, 1, 1, 2, 2, 2},
                {0, 1, 1, 1, 2, 2}
            };
            int idx = b[(int)severityRating, (int)probabilityRating];
            return a[idx];
        }

        private static int GetRiskCode(Severity severityRating, Probability probabilityRating)
        {
            int[] a = new int[4] { 0, 1, 2, 3 };
            int[,] b = new int[6, 6]
            {
                {0, 0, 0, 0, 0, 0},
                {0, 1, 2, 3, 3, 3},
                {0, 1, 2, 2, 3, 3},
                {0, 1, 2, 2, 2, 3},
                {0, 1, 1, 2, 2, 2},
                {0, 1, 1, 1, 2, 2}
            };
            int idx = b[(int)severityRating, (int)probabilityRating];
            return a[idx];
        }
    }
}
