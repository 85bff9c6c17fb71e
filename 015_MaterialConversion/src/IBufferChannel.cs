/*
 * Takes ChangeRecord items one at a time through Push and returns a ChangeSnapshot from Pull.
 */
namespace MaterialConversion {
    public interface IBufferChannel {
        void Push(ChangeRecord record);
        ChangeSnapshot Pull();
    }
}
