/*
 * Base for migrations: each subclass sets its version and implements Apply.
 */
namespace LandeTec.Migration
{
    public abstract class Patch
    {
        public int ApplicationVersion;

        public abstract void Apply();
    }
}
