namespace Assets.Scripts
{
    public static class SoundExtensions
    {
        public static void StopFade(this MechSoundsManager.Sound sound)
        {
            sound.StopFade(1.5f);
        }
    }
}
