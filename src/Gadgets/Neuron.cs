/*
 * Models one network node. It keeps a bias and the positions of its incoming and outgoing synapses
 * in the network's shared synapse list, plus object lists that ConnectNeurons rebuilds from those
 * positions. In each training step, CalculateValue runs forward; then CalculateGradient and
 * UpdateWeights run in the backward pass, using the stored value and gradient.
 */
namespace Gadgets
{
    [System.Serializable]
    public class Neuron
    {
        // 数据
        [System.NonSerialized]
        [Newtonsoft.Json.JsonIgnore]
        public System.Collections.Generic.List<Synapse> fromSynapses;
        [System.NonSerialized]
        [Newtonsoft.Json.JsonIgnore]
        public System.Collections.Generic.List<Synapse> toSynapses;
        
        /// <summary>
        /// Positions into NeuralNetwork.synapses. These lists, not the object lists, are serialized
        /// and copied, and they must be remapped whenever that list is compacted.
        /// </summary>
        public System.Collections.Generic.List<int> fromSynapseIndexes;
        public System.Collections.Generic.List<int> toSynapseIndexes;

        public float bias;
        private float biasDelta;
        private float gradient;
        [Newtonsoft.Json.JsonIgnore]
        public float value { get; set; }

        public Neuron()
        { }

        /// <summary>
        /// Copies only the indexes and the bias; value, gradient, biasDelta and the synapse object
        /// lists stay at their defaults until ConnectNeurons and training fill them.
        /// </summary>
        public Neuron(Neuron source)
        {
            this.fromSynapseIndexes = new System.Collections.Generic.List<int>(source.fromSynapseIndexes);
            this.toSynapseIndexes = new System.Collections.Generic.List<int>(source.toSynapseIndexes);

            this.bias = source.bias;
        }

        /// <summary>
        /// 初始化. 神经元的值.
        /// </summary>
        public void Initialize()
        {
            InitializeLists();

            this.bias = UnityEngine.Random.Range(-1f, 1f);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="layerIndex"></param>
        /// <param name="neuronIndex"></param>
        /// <param name="synapses">关联</param>
        /// <param name="fromLayer"></param>
        public void Initialize(int layerIndex, int neuronIndex, System.Collections.Generic.List<Synapse> synapses, Layer fromLayer)
        {
            InitializeLists();

            this.bias = UnityEngine.Random.Range(-1f, 1f);

            // Create the synapses feeding into the layer
            for (int n = 0; n < fromLayer.neurons.Count; n++)
            {
                Neuron fromNeuron = fromLayer.neurons[n];
                Synapse s = new Synapse();
                // The index is the list length before Add, so it names the new synapse. One
                // synapse is created per neuron of the previous layer and recorded at both ends.
                int synapseIndex = synapses.Count;
                synapses.Add(s);
                s.Initialize(layerIndex - 1, n, layerIndex, neuronIndex);
                
                this.fromSynapseIndexes.Add(synapseIndex);
                fromNeuron.toSynapseIndexes.Add(synapseIndex);
            }
        }

        private void InitializeLists()
        {
            this.fromSynapseIndexes = new System.Collections.Generic.List<int>();
            this.toSynapseIndexes = new System.Collections.Generic.List<int>();
        }

        public virtual float CalculateValue()
        {
            float sum = 0;
            for (int i = 0; i < fromSynapses.Count; i++)
            {
                // Sums the upstream values weighted by their synapses, adds the bias and applies
                // the sigmoid; upstream neurons must already be computed.
                sum += this.fromSynapses[i].weight * this.fromSynapses[i].fromNeuron.value;
            }

            sum += this.bias;
            return this.value = NeuralNetwork.SigmoidFunction(sum);
        }

        public virtual float CalculateDerivative()
        {
            return NeuralNetwork.SigmoidDerivative(this.value);
        }

        public float CalculateError(float target)
        {
            return target - this.value;
        }

        public float CalculateGradient(float target)
        {
            // Output-layer gradient: the error times the sigmoid slope, so target 1 with value 0.8
            // gives 0.2 × 0.16 = 0.032.
            return this.gradient = CalculateError(target) * CalculateDerivative();
        }

        public float CalculateGradient()
        {
            float sum = 0;
            for (int i = 0; i < toSynapses.Count; i++)
            {
                // The hidden-layer gradient reads the gradients of downstream neurons, so the next
                // layer must be done first.
                sum += this.toSynapses[i].toNeuron.gradient * this.toSynapses[i].weight;
            }
            
            return this.gradient = sum * CalculateDerivative();
        }

        public void UpdateWeights(float learnRate, float momentum)
        {
            float prevDelta = biasDelta;
            // Momentum adds a share of the previous step: learnRate 0.9, gradient 0.1, previous
            // delta 0.05 and momentum 0.04 give a delta of 0.09 and bias += 0.092. Weights follow
            // the same rule, scaled by the upstream value.
            biasDelta = learnRate * this.gradient;
            this.bias += biasDelta + momentum * prevDelta;
            foreach (Synapse s in fromSynapses)
            {
                prevDelta = s.weightDelta;
                s.weightDelta = learnRate * this.gradient * s.fromNeuron.value;
                s.weight += s.weightDelta + momentum * prevDelta;
            }
        }
    }
}
