/*
 * Base for shop components: subclasses store their shop interface through Initialize and may
 * override the tab-change hook.
 */
using UnityEngine;

public abstract class UniversalShop : MonoBehaviour
{
    protected UniversalShopInterface shopInterface;

    protected void Initialize( UniversalShopInterface pUniversalShopInterface )
    {
        shopInterface = pUniversalShopInterface;
    }

    public virtual void OnTabSelectedChange( int tabIndex )
    {
 
    }
}
