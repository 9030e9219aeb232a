namespace BattleHavoc
{
#if WINDOWS || XBOX
    static class Program
    {
        static void Main(string[] args)
        {
            using (BattleHavocGame game = new BattleHavocGame())
            {
                game.Run();
            }
        }
    }
#endif
}
