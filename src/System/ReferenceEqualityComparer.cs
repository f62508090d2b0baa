/*
 * Compares objects by identity: Equals uses the object == operator, so distinct instances never
 * match even if equal by value; null hashes to 0.
 */
namespace System
{
    public class ReferenceEqualityComparer : Collections.Generic.EqualityComparer<object>
    {
        public override bool Equals(object x, object y)
        {
            return x == y;
        }
        public override int GetHashCode(object obj)
        {
            if (obj == null)
                return 0;
            return obj.GetHashCode();
        }
    }
}
