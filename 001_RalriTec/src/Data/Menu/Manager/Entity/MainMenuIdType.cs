namespace RalriTec.Data.Menu.Manager.Entity
{
    /// <summary>
    /// Values are fixed ids, not a sequence, and members are listed out of numeric order. A new
    /// member needs an explicit value: one added after ReviewPatientCases (61) without a value
    /// would get 62, the same as ReviewMyQuickPassLog. No member is 0, so default(MainMenuIdType)
    /// names no item. Some names differ from their summaries, for example SubmitClinicalHours is
    /// summarised as Clinical Hours.
    /// </summary>
    public enum MainMenuIdType
    {
        /// <summary>
        /// Messages to Review
        /// </summary>
        MessagesToReview = 19,

        /// <summary>
        /// Admin Inbox
        /// </summary>
        AdminInbox = 23,

        /// <summary>
        /// Evaluations to Complete / Task to Do 
        /// </summary>
        EvaluationsToComplete = 123,

        /// <summary>
        /// Evaluations to Sign
        /// </summary>
        EvaluationsToSign = 124,

        /// <summary>
        /// Evaluations to Review
        /// </summary>
        EvaluationsToReview = 608,

        /// <summary>
        /// CME Evaluations to Complete
        /// </summary>
        CMEEvaluationsToComplete = 509,

        /// <summary>
        /// Assign Evaluations
        /// </summary>
        AssignEvaluations = 667,

        /// <summary>
        /// Personal Evaluation Report
        /// </summary>
        PersonalEvaluationReport = 654,

        /// <summary>
        /// Review Milestone Performance
        /// </summary>
        ReviewMilestonePerformace = 125,

        /// <summary>
        /// PIP Inbox
        /// </summary>
        PIPInbox = 1268,

        /// <summary>
        /// Quizzes to Complete
        /// </summary>
        QuizzesToComplete = 669,

        /// <summary>
        /// Assignments to Complete / Learning Assignments
        /// </summary>
        LearningAssignments = 65,

        /// <summary>
        /// Learning Assignments to Review
        /// </summary>
        ReviewLearningAssignments = 1000,

        /// <summary>
        /// Conference Attendance
        /// </summary>
        ConferenceAttendance = 25,

        /// <summary>
        /// My Portfolio
        /// </summary>
        MyPortfolio = 668,

        /// <summary>
        /// Scan QR Code
        /// </summary>
        ScanQRCode = 1036,

        /// <summary>
        /// Clinical Hours
        /// </summary>
        SubmitClinicalHours = 666,

        /// <summary>
        /// Clinical Hours Compliance
        /// </summary>
        VerifyClinicalHours = 665,

        /// <summary>
        /// Clinical Hours Compliance Violations
        /// </summary>
        ReviewClinicalHourViol = 24,

        /// <summary>
        /// My Schedule
        /// </summary>
        MySchedule = 660,

        /// <summary>
        /// Quick Pass Log
        /// </summary>
        ReviewMyQuickPassLog = 62,

        /// <summary>
        /// Procedure Logs
        /// </summary>
        ReviewProcedures = 60,

        /// <summary>
        /// Procedure Competency
        /// </summary>
        ProcedureCompetency = 999,

        /// <summary>
        /// Patient Cases
        /// </summary>
        ReviewPatientCases = 61
    }
}
