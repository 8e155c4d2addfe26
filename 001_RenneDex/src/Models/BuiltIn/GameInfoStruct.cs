namespace RenneDex.Models.BuiltIn
{
    public struct GameInfoStruct
    {
        public string CategoryOrGameName { get; set; }
        public string Difficulty { get; set; }
        public string HighScore { get; set; }
        public int Count { get; set; }
        public bool New { get; set; }
    }
}
