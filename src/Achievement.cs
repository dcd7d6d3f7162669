/*
 * Hides an achievement's UI object once the player has earned it: on every enable it reads the
 * player's flag for its configured type and stays active only while that flag is false. Also
 * declares a behavior-free data class of underline settings.
 */
using System;
using UnityEngine;

public class AchievementItem: MonoBehaviour
{
    /// <summary>
    /// Unity serializes this as the enum's integer, so the explicit values below decide which
    /// achievement each saved item means.
    /// </summary>
    [SerializeField] private AchivementType _type;

    private void OnEnable()
    {
        // Runs on each enable, so an achievement earned while the item was hidden removes the item
        // the next time it would show.
        switch (_type)
        {
            case AchivementType.步入财富:
            {
                gameObject.SetActive(!GameManager.GetPlayer().步入财富);
                break;
            }
            
            case AchivementType.百万富翁:
            {
                gameObject.SetActive(!GameManager.GetPlayer().百万富翁);
                break;
            }
            
            case AchivementType.千万富翁:
            {
                gameObject.SetActive(!GameManager.GetPlayer().千万富翁);
                break;
            }
            
            case AchivementType.亿万富翁:
            {
                gameObject.SetActive(!GameManager.GetPlayer().亿万富翁);
                break;
            }
            
            case AchivementType.失去理智:
            {
                gameObject.SetActive(!GameManager.GetPlayer().失去理智);
                break;
            }
            
            case AchivementType.天降横财:
            {
                gameObject.SetActive(!GameManager.GetPlayer().天降横财);
                break;
            }
            
            case AchivementType.羡慕不来:
            {
                gameObject.SetActive(!GameManager.GetPlayer().羡慕不来);
                break;
            }
            
            case AchivementType.宅男之敌:
            {
                gameObject.SetActive(!GameManager.GetPlayer().宅男之敌);
                break;
            }
            
            case AchivementType.第一型号:
            {
                gameObject.SetActive(!GameManager.GetPlayer().第一型号);
                break;
            }
            
            case AchivementType.最强机师:
            {
                gameObject.SetActive(!GameManager.GetPlayer().最强机师);
                break;
            }
            
            default:
                // Reached only when _type holds an integer with no named member.
                throw new ArgumentOutOfRangeException();
        }
    }

    public enum AchivementType
    {
        步入财富 = 0,
        百万富翁 = 1,
        千万富翁 = 2,
        亿万富翁 = 3,
        失去理智 = 4,
        天降横财 = 5,
        羡慕不来 = 6,
        宅男之敌 = 7,
        第一型号 = 8,
        最强机师 = 9
    }

    
}

/// <summary>
/// Public fields with no logic; each starts at its default, such as zero width and height.
/// </summary>
internal class UnderlineProperty
{
    public Color _color;
    public Vector3 _position;
    public float _width;
    public float _height;
    public Vector2 _privot;
}
