/*
 * Holds the neuron list of one network layer. The parameterless constructor leaves the list null
 * until Initialize, and the copy constructor deep-copies each neuron through Neuron's copy
 * constructor.
 */
namespace Gadgets
{
    [System.Serializable]
    public class Layer
    {
        // data
        public System.Collections.Generic.List<Neuron> neurons;

        // 构造函数
        public Layer()
        { }

        public Layer(Layer source)
        {
            this.neurons = new System.Collections.Generic.List<Neuron>(
                System.Linq.Enumerable.Select(source.neurons, n => new Neuron(n)));
        }
        
        /// <summary>
        /// 神经单元: 每层神经元在算法调整后各有不同.
        /// </summary>
        public void Initialize()
        {
            this.neurons = new System.Collections.Generic.List<Neuron>();
        }

        
    }
}
