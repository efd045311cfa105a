/*
 * Plain holder: the constructor copies id, name, lifeTime and isActive into public fields that
 * stay mutable.
 */
namespace Libs
{
    /// <summary>
    /// One row of the Evaluation table.
    /// </summary>
    public class Evaluation
    {
        public int id;
        public string name;
        public int lifeTime;
        public bool isActive;

        public Evaluation(int id, string name, int lifeTime, bool isActive)
        {
            this.id = id;
            this.name = name;
            this.lifeTime = lifeTime;
            this.isActive = isActive;
        }
    }
}
