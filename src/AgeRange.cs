namespace Libs
{
    /// <summary>
    /// Define a faixa etária de um cliente (utilizada no relatório de Monitoramento)
    /// </summary>
    public enum AgeRange
    {
        /// <summary>
        /// Ranges are member names only; a customer under 16 has no matching value.
        /// </summary>
        Age16to24,
        Age25to30,
        Age31to40,
        Age41to50,
        Age50up
    }
}
