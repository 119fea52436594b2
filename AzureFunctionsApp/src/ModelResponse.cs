/*
 * Holds the label and confidence read from the model API reply; ToString gives the sentence that
 * the functions log.
 */
namespace AzureFunctionsApp
{
    public class ModelResponse
    {
        public string Label { get; }

        public double Confidence { get; }

        public ModelResponse(string label, double confidence)
        {
            Label = label;
            Confidence = confidence;
        }

        public override string ToString()
        {
            return $"Data seems to be {Label} with confidence {Confidence}";
        }
    }
}
