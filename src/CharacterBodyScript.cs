/*
 * Reacts to the player body's trigger contacts, doing nothing while the engine's DestroyObstacle
 * flag is off. Obstacles tagged VS are skipped once destroyed. Index 27 calls GetMushroom, and the
 * rest pass 0.5 to DestroyObstacle if breakable, else 1, then call TriggerDestroy; either way the
 * obstacle is destructed. Coins are earned and water calls Drawn.
 */
using UnityEngine;

public class CharacterBodyScript : MonoBehaviour
{
    void OnTriggerEnter(Collider col)
    {
        if (!ElretroEngine.i.DestroyObstacle)
            return;
        
        if (col.gameObject.CompareTag("VS"))
        {
            // The ObstacleScript sits on the parent of the collider that entered.
            ObstacleScript obs = col.transform.parent.GetComponent<ObstacleScript>();

            if (obs.IsDestroyed)
                return;
            
            if(obs.data.index == 27)
                ElretroEngine.i.GetMushroom();
            else
            {
                if (obs.config.breakable)
                    ElretroEngine.i.playerScript.DestroyObstacle(0.5f);
                else
                    ElretroEngine.i.playerScript.DestroyObstacle(1f);

                ElretroEngine.i.playerScript.TriggerDestroy();
            }

            obs.Destruct();
        }
        else if (col.gameObject.CompareTag("Coin"))
        {
            CoinScript cs = col.transform.GetComponent<CoinScript>();
            cs.Earn();
        }
        else if (col.gameObject.CompareTag("Water"))
        {
            if (ElretroEngine.i.playerScript != null)
                ElretroEngine.i.playerScript.Drawn();
        }
    }
}
