/*
 * After base init, finds the area under the view and, if there is one, makes the map object
 * clickable on final selection; its first selection shows the area level via SoaringText and
 * returns true when the area is locked and above the player's level, or the object isn't
 * clickable.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;

using UnityEngine;

public class EntityStaticUnblocked : EntityStatic
{
    protected override void Init()
    {
        base.Init();
        
        if(Map != null){
            var area = AreaManager.FindArea(ViewObjectPosition);

            if(area == null) 
                return;
            
            Map.IsClickableSet(this, requiredOnFinalSelection: true);
            Map.OnSelectFirst += (_isClickable) => {                
                if((Player.level < area.Level && !area.Unlocked) || !_isClickable){
                    SoaringText.instance.Init(area.Level);
                    return true;
                }
                return false;                
            };
        }
    }
}
