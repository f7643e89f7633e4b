/*
 * A cooldown asset: SetTimeStamp stores the time CooldownTime seconds from now, and CheckTime
 * reports ready once play time passes it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SOCooldown",menuName = "SO/Cooldown")]
public class SOCooldown : ScriptableObject
{
    [SerializeField] private float CooldownTime;

    [SerializeField] private float  TimeStamp;

    public void Initialize()
    {
        TimeStamp = 0;
    }

    public void SetTimeStamp()
    {
        TimeStamp = Time.time + CooldownTime;
    }

    public float GetTimeStamp()
    {
        return TimeStamp;
    }

    public float GetCooldownTime(){
        return CooldownTime;
    }

    public bool CheckTime()
    {
       
        // Strictly later: with a stamp of 12.5, a Time.time of exactly 12.5 is not ready yet.
        if (Time.time > TimeStamp)
        {
            return true;
        }

       return false;
    }

}
