namespace Torrozo.Core.RT.PLC
{
    /// <summary>
    /// The input and output frames of one PLC data block. UpdateDI/UpdateAI copy the input frame
    /// into the caller's arrays; UpdateDO/UpdateAO copy the caller's arrays into the output frame.
    /// </summary>
    public interface IDataBuffer<TIn, TOut>
    {
        TIn Input { get; set; }

        TOut Output { get; set; }

        void UpdateDI(bool[] values);

        void UpdateAI(float[] values);

        void UpdateDO(bool[] values);

        void UpdateAO(float[] values);
    }
}
