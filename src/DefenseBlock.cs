/*
 * A BlockBase subclass whose resource, color and damage overrides do nothing.
 */
using UnityEngine;

public class DefenseBlock : BlockBase
{
    public override void LoadMyOwnResources()
    {

    }

    public override void SetMyOwnColor()
    {

    }

    public override void GotDamage(bool dieNow = false)
    {

    }
}
