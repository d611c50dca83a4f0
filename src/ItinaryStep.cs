/*
 * Holds only inspector-assigned references: a step image, five alternative sprites and a color,
 * with no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItinaryStep : MonoBehaviour
{
    public Image StepImage;

    public Sprite SprintSprite;
    public Sprite ClimbSprite;
    public Sprite WheelSprite;
    public Sprite StuntSprite;
    public Sprite NotPlayedSprite;
    public Color NotPlayedColor;
}
