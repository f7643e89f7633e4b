using UnityEngine;

[CreateAssetMenu(fileName = "QF_", menuName = "SO/Flag/QuestItem", order = 1)]
public class QuestFlagSO : ScriptableObject
{
    [SerializeField] 
    private int itemId;

    [SerializeField]
    private bool isActivate;

    public  void Activate()
    {
       isActivate = (!isActivate);
    }

    public void SetIsActivate(bool value)
    {
      isActivate = value;
    }

    public void SetItemId(int value)
    {
       itemId = value;
    }

    public void SetQuestFlagObject(QuestFlagSO value)
    {
       isActivate = value.isActivate;
       itemId = value.itemId;
    }

 /// <summary>
 /// SetQuestFlag 
 /// </summary>
 /// <param name="key"></param> Establece el Id
 /// <param name="isactivated"></param>Establece si esta activado
    public void SetQuestFlag(int key, bool isactivated)
    {
       itemId = key;
       isActivate = isactivated;
    }

   public bool GetCondition()
    {
        return this.isActivate;
    }

    public int GetId() { 
      return itemId;
    }

    /// <summary>
    /// Devuelve un QF que se usa mas al trabajar con lista de QF
    /// </summary>
    /// <returns></returns>
    public QuestFlagSO GetQuestFlag()
    {
      return this;
    }
}
