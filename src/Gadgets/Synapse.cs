/*
 * Describes one weighted connection by the layer and neuron indices at each end, where -1 marks an
 * end not yet set. Only the indices and weight are serialized or copied, so the neuron references
 * and weightDelta start empty and NeuralNetwork.ConnectNeurons must relink them. Initialize sets
 * the indices and draws a random starting weight from -1 to 1.
 */
using Newtonsoft.Json;
using System;


namespace Gadgets
{
    [Serializable]
    public class Synapse
    {
        // 数据
        [NonSerialized]
        [JsonIgnore]
        public Neuron fromNeuron;
        [NonSerialized]
        [JsonIgnore]
        public Neuron toNeuron;

        public float weight;
        public int fromLayerIndex = -1;
        public int fromNeuronIndex = -1;
        public int toLayerIndex = -1;
        public int toNeuronIndex = -1;

        [JsonIgnore]
        public float weightDelta { get; set; }

        // 构造函数
        public Synapse()
        { }

        public Synapse(Synapse source)
        {
            this.fromLayerIndex = source.fromLayerIndex;
            this.fromNeuronIndex = source.fromNeuronIndex;
            this.toLayerIndex = source.toLayerIndex;
            this.toNeuronIndex = source.toNeuronIndex;
            this.weight = source.weight;
        }
        
        public void Initialize(int fromLayerIndex, int fromNeuronIndex, int toLayerIndex, int toNeuronIndex)
        {
            this.fromLayerIndex = fromLayerIndex;
            this.fromNeuronIndex = fromNeuronIndex;
            this.toLayerIndex = toLayerIndex;
            this.toNeuronIndex = toNeuronIndex;
            this.weight = UnityEngine.Random.Range(-1f, 1f);
        }
    }
}
