/*
 * Holds plain per-character data: a move-mode enum and a struct of ownership, pricing and tuning
 * fields, with no logic.
 */
using UnityEngine;

public enum CharacterMoveMode
{
    Hop, Fly
}

/// <summary>
/// Unity can serialize and edit this struct as a field, and assignment copies it.
/// </summary>
[System.Serializable]
public struct CharacterData
{
    public int id;
    public string name;
    public bool Owned;
    public float speed;
    public int tier;
    public CharacterMoveMode moveMode;
    public int odd;
    public float priceInDollar;
    public bool IsNew;
    public float rotateSpeed;
    public float minSpeed;
    public float obsRecovery;
    public float enmRecovery;
    public float bulletLoss;
    public float idleLoss;
    public bool IsNewCharacter;
    public int tileOffset;
    public bool Purchasable;
}
