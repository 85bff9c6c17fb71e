/*
 * Anything with a parameterless Update step.
 */
namespace MaterialConversion {
    public interface IUpdatable {
        void Update();
    }
}
