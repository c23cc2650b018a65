/*
 * Forwards the start and end of clearing to the ClearableObject on its view. When that object
 * reports a full clear, it grants GiveOnClear to the player, spawns bouncing SpawnOnClear pickups
 * at the view, and destroys the view and itself. The subscription only lasts from OnViewEnable to
 * OnViewDisable. While no such component is found, ClearingBegin does nothing and ClearingEnd
 * returns false.
 */
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

[HideEntities]
public class EntityClearable : EntityBase
{
    private ClearableObject clearableObject;

    public ItemLight[] GiveOnClear = new ItemLight[0];
    public ItemLight[] SpawnOnClear = new ItemLight[0];

    public event System.Action<bool> OnClearEnd;

    public void ClearingBegin()
    {
        if (clearableObject != null)
            clearableObject.ClearingBegin();
    }

    public bool ClearingEnd()
    {
        if (clearableObject != null)
            return clearableObject.ClearingEnd();

        return false;
    }

    protected override void OnViewEnable()
    {
        clearableObject = GetViewComponent<ClearableObject>();

        if (clearableObject != null)
            clearableObject.OnClearEnd += DestroyOnClear;

    }

    private void DestroyOnClear(bool _cleared)
    {
        // Listeners hear about every end, cleared or not, but rewards and destruction follow only
        // a full clear.
        OnClearEnd.Execute(_cleared);

        if (_cleared)
        {
            Player.Items.AddItems(ItemLight.AsItems(GiveOnClear), ViewGameObject, StatisticTag.DESTROY,  ProcessMethod.NoCheck, DisplayType.Normal);
            

            foreach (ItemLight clearResultItem in SpawnOnClear)
            {
                ItemObject io = ItemObject.Create(clearResultItem, ViewObjectPosition + Extensions.RandomXZ(Vector3.one, -0.5f, 0.5f));
                ObjectParticle op = io.gameObject.AddComponent<ObjectParticle>();
                op.Life = -1;
                op.Drag = new Vector3(0.98f, 1f, 0.98f);
                op.BounseKoef = new Vector3(0.6f, -0.25f, 0.6f);
                op.UseBounce = true;
                // Each pickup is launched at 3 units per second upward plus a horizontal
                // component, and gravity of 9.81 pulls it down.
                op.Speed = Vector3.up * 3 + Extensions.RandomXZ(new Vector3(1, 0, 1), -1f, 1f);
                op.Gravity = Vector3.down * 9.81f;
            }
            
            // The view GameObject is destroyed after a 3-second delay, while the entity's own
            // Destroy overload is called at once.
            Destroy(clearableObject.gameObject, 3);
            Destroy(false, false);
        }
    }

    protected override void OnViewDisable()
    {
        if (clearableObject != null)
            clearableObject.OnClearEnd -= DestroyOnClear;
        
        // Dropping the reference makes the next OnViewEnable look up the component afresh.
        clearableObject = null;
    }
}
