namespace Rebellion
{
    /// <summary>
    /// The turrets around a chest room's ambush chest; they start their AI when the hero starts
    /// unlocking the chest.
    /// </summary>
    public class CreepGroup
    {
        public UnitController[] Turrets;

        public void ActivateTurretsOnChest(ChestController chest)
        {
            foreach (var turret in Turrets)
            {
                // A turret killed or removed before the unlock is skipped.
                if (turret)
                    turret.GetComponent<AiBrain>().ResumeAi();
            }
        }
    }
}
