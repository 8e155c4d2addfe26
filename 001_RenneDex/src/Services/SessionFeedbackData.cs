using RenneDex.Models.BranelinAPI;

namespace RenneDex.Services
{
    public static class SessionFeedbackData
    {
        public static SessionFeedback SessionFeedback { get; set; }
    }
}
