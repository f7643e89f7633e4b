using UnityEngine;

[CreateAssetMenu(fileName = "SOStat", menuName = "SO/Stat")]
public class SOStat : ScriptableObject
{
    [SerializeField] public  float maxAmount;
    [SerializeField] public float currentAmount;
    [SerializeField] public float defenseAmount;
    [SerializeField] public string StatName;
    [SerializeField] public bool maxReached;
    [SerializeField] public bool ceroReached;
    //Function realiza un incremento a la instancia que tiene asociada teniendo en cuenta el valor maximo de la barra
    //Ejecuta la función Reached si el amount sumado a la cantidad actual supera el valor maximo
    public void IncreasAmount(float  Amount)
    {
        // Strict comparison: landing exactly on maxAmount does not set maxReached.
        if (currentAmount + Amount > maxAmount)
        {
            currentAmount = maxAmount;
            Reached();
        }

        else {
            currentAmount = currentAmount + Amount;
        
        }
       

    }

    private void Reached() {
        maxReached = true;
    }

    private void Exausted() {
        ceroReached = true;
    }

    //function realiza una reducción a la instancia que tiene asociada descontando la defensa
    //Ejecuta la función exausted si la cantidad actual llega a cero
    public void ReduceAmount(float amount) 
    {
        // Defense is subtracted first and floored at zero, so a weak hit never heals: 10 minus
        // defense 4 removes 6, and 3 minus defense 4 removes 0.
        amount = Mathf.Max(0f, amount - defenseAmount);
        currentAmount = currentAmount - amount;

        // Hitting exactly zero also counts as exhausted.
        if (currentAmount <= 0)
        {
            currentAmount = 0;
            Exausted();
        }
    }


    //Reduce el valor del amount directamente.
    public void DirectReduceAmount(float amount)
    {
        // Bypasses defenseAmount.
        currentAmount = currentAmount - amount;

        if (currentAmount <= 0)
        {
            Exausted();
        }
        

    }


}
