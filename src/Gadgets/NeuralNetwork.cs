// 数据
// 神经网络

namespace Gadgets
{
    using UnityEngine;


    /// <summary>
    /// 原理: 测试其单层的效果, 对其训练的权重(weights/bias)和梯度(gradient)进行调整。
    /// </summary>
    [System.Serializable]
    public class NeuralNetwork
    {
        // 构造函数: 需要输入参数设置
        public NeuralNetwork() : base()
        { }
        
        /// <summary>
        /// Deep copy: names, learning settings, layers and synapses are copied by value, but the
        /// object links are not, so ConnectNeurons must run before Train or Compute.
        /// </summary>
        public NeuralNetwork(NeuralNetwork source) : base()
        {
            this.inputNames = System.Linq.Enumerable.ToArray(source.inputNames);
            this.outputNames = System.Linq.Enumerable.ToArray(source.outputNames);

            this.learnRate = source.learnRate;
            this.momentum = source.momentum;

            this.layers = new System.Collections.Generic.List<Layer>(
                System.Linq.Enumerable.Select(source.layers, l => new Layer(l)));
            this.synapses = new System.Collections.Generic.List<Synapse>(
                System.Linq.Enumerable.Select(source.synapses, s => new Synapse(s)));
        }

        // 数据结构
        [Header("Data")]
        public string[] inputNames;
        public string[] outputNames;

        // In order
        public System.Collections.Generic.List<Layer> layers;
        /// <summary>
        /// A flat list of all connections. Neurons refer into it by position, so removing an entry
        /// requires renumbering through RemapSynapses.
        /// </summary>
        public System.Collections.Generic.List<Synapse> synapses;


        // 隐藏层: 训练参数
        // 注: 该参数需要持续调整.
        [Header("Learning")]
        public float learnRate = 0.9f;          // 学习率
        /// <summary>
        /// BackPropagate reads both values and passes them to each neuron's UpdateWeights.
        /// </summary>
        public float momentum = 0.04f;          // 惯性 (在梯度下降的方向上行进的速度)


        /// <summary>
        /// 数据的输入层
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Layer inputLayer
        {
            get
            {
                // Needs layers filled by Initialize or deserialization; the first layer is always
                // the input layer and the last is always the output layer.
                return this.layers[0];
            }
        }

        /// <summary>
        /// 数据的输出层
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Layer outputLayer
        {
            get
            {
                return this.layers[this.layers.Count - 1];
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="inputNames"></param>
        /// <param name="hiddenLayerSizes"></param>
        /// <param name="outputNames"></param>
        public void Initialize(string[] inputNames, int[] hiddenLayerSizes, string[] outputNames)
        {
            // Builds the layers in the order input, hidden, output. The name arrays are copied, so
            // later changes to the caller's arrays do not affect the names stored here.
            this.inputNames = System.Linq.Enumerable.ToArray(inputNames);
            this.outputNames = System.Linq.Enumerable.ToArray(outputNames);

            this.layers = new System.Collections.Generic.List<Layer>();
            this.synapses = new System.Collections.Generic.List<Synapse>(); //每个神经单元的关联

            // 1. 添加输入层: 不作为真正的神经单元, 仅传送输入数据 [X0]
            this.layers.Add(new Layer());
            // Input neurons get a bias and empty index lists but no incoming synapses; Train
            // writes their values directly.
            this.layers[0].Initialize();
            for (int i = 0; i < inputNames.Length; i++)
            {
                // 添加神经单元(节点)
                Neuron inputNeuron = new Neuron();
                inputNeuron.Initialize();
                this.layers[0].neurons.Add(inputNeuron);
            }

            // 输入层
            Layer lastLayer = this.layers[0];
            // 2. 添加隐藏层: 网络的中间层
            for (int layerIndex = 1; layerIndex <= hiddenLayerSizes.Length; layerIndex++)
            {
                this.layers.Add(new Layer());
                this.layers[layerIndex].Initialize();
                // Each hidden neuron connects to every neuron of lastLayer. For 2 inputs, hidden
                // sizes {3} and 1 output, this makes 2 × 3 + 3 × 1 = 9 synapses, numbered in
                // creation order.
                for (int neuronIndex = 0; neuronIndex < hiddenLayerSizes[layerIndex - 1]; neuronIndex++)
                {
                    Neuron hiddenNeuron = new Neuron();
                    hiddenNeuron.Initialize(layerIndex, neuronIndex, this.synapses, lastLayer);
                    this.layers[layerIndex].neurons.Add(hiddenNeuron);
                }

                // lastLayer moves forward so that the next layer wires to this one; with no hidden
                // sizes, the output connects straight to the inputs.
                lastLayer = this.layers[layerIndex];
            }
            
            // 3. 添加输出层
            this.layers.Add(new Layer());
            this.layers[this.layers.Count - 1].Initialize();
            for (int i = 0; i < outputNames.Length; i++)
            {
                Neuron outputNeuron = new Neuron();
                // The output layer's index is the current count minus one, and Initialize records
                // it in each new synapse.
                outputNeuron.Initialize(this.layers.Count - 1, i, this.synapses, lastLayer);
                this.layers[this.layers.Count - 1].neurons.Add(outputNeuron);
            }
        }

        public int GetInputSize()
        {
            return this.layers[0].neurons.Count;
        }

        public int GetOutputSize()
        {
            return this.layers[this.layers.Count - 1].neurons.Count;
        }

        public int GetHiddenLayerCount()
        {
            // Counts every layer except the first and last, so a network built by Initialize with
            // no hidden sizes reports 0.
            return this.layers.Count - 2;
        }

        public int GetHiddenLayerSize(int index)
        {
            // Index 0 is the first hidden layer, which is stored at layers[1].
            return this.layers[index + 1].neurons.Count;
        }

        /// <summary>
        /// 抽. 削减网络需要好几步. 不仅要移除Synapse, 还要移除指向过时Synapse的Neurons.
        /// </summary>
        /// <param name="minWeight"></param>
        public void Decimate(float minWeight)
        {
            // Decimate synapses
            int[] updatedIndexes = new int[this.synapses.Count];
            // Synapses whose absolute weight is below minWeight are marked -1, and the others get
            // their position after compaction. Weights 0.5, 0.01 and -0.3 with minWeight 0.1 give
            // the table {0, -1, 1}.
            int decimatedCount = 0;
            for (int i = 0; i < this.synapses.Count; i++)
            {
                if (Mathf.Abs(this.synapses[i].weight) < minWeight)
                {
                    updatedIndexes[i] = -1;  // Mark for removal
                    decimatedCount++;
                }
                else
                {
                    updatedIndexes[i] = i - decimatedCount;  // Calculate upated index
                }
            }
            // Removing synapses first can leave hidden neurons with no inputs or no outputs. The
            // neuron pass then removes those neurons along with their remaining synapses.
            RemapSynapses(updatedIndexes);

            // Decimate neurons
            RemoveDeadNeurons();
        }

        /// <summary>
        /// Walks the hidden layers from last to first. Removing neurons in layer l deletes their
        /// synapses, which can leave neurons in layer l − 1 with no outgoing links; these are
        /// caught when l − 1 is visited. The input and output layers are never touched.
        /// </summary>
        private void RemoveDeadNeurons()
        {
            // For each hidden layer:
            for (int l = this.layers.Count - 2; l >= 1; l--)
            {
                Layer layer = this.layers[l];
                int[] neuronRemapTable = new int[layer.neurons.Count];
                int decimatedCount = 0;
                
                // Remap the neurons
                for (int n = 0; n < layer.neurons.Count; n++)
                {
                    Neuron neuron = layer.neurons[n];
                    // Either list being empty is enough; both need not be empty.
                    if (neuron.fromSynapseIndexes.Count == 0 || neuron.toSynapseIndexes.Count == 0)
                    {
                        // A hidden layer neuron that is not connected to anything can be removed
                        neuronRemapTable[n] = -1;  // Mark for removal
                        decimatedCount++;
                    }
                    else
                    {
                        // Survivors shift down by the number removed before them, so {keep, drop,
                        // keep} gives {0, -1, 1}.
                        neuronRemapTable[n] = n - decimatedCount;  // Calculate upated index
                    }
                }

                RemapNeuronsAndSynapses(l, neuronRemapTable);
            }
        }

        private void RemapNeuronsAndSynapses(int layerIndex, int[] neuronRemapTable)
        {
            // Remove the neurons
            Layer layer = this.layers[layerIndex];
            int kept = 0;
            for (int n = 0; n < neuronRemapTable.Length; n++)
            {
                if (neuronRemapTable[n] == -1)  // If the neuron is no longer used
                {
                    // kept counts the survivors seen so far, and each earlier removal shifts the
                    // list, so the current neuron is always at position kept.
                    layer.neurons.RemoveAt(kept);  // Remove it from the layer
                }
                else
                {
                    kept++;
                }
            }

            // Now all of the neurons have been removed, so we should update the neuron indexes in the synapses
            for (int s = 0; s < this.synapses.Count; s++)
            {
                Synapse synapse = this.synapses[s];

                // Synapse ends are renumbered through the table. Ends that touched a removed
                // neuron become -1, and those synapses are deleted in the next pass.
                if (synapse.fromLayerIndex == layerIndex)
                {
                    synapse.fromNeuronIndex = neuronRemapTable[synapse.fromNeuronIndex];
                }
                if (synapse.toLayerIndex == layerIndex)
                {
                    synapse.toNeuronIndex = neuronRemapTable[synapse.toNeuronIndex];
                }
            }

            // Through all of this, we may have actually created synapses that reference non-existing
            // neurons. So we need to find and remove these synapses.
            int[] synapseRemapIndexes = new int[this.synapses.Count];
            // Built like the table in Decimate: each synapse gets -1 or its position after
            // compaction.
            int decimatedSynapses = 0;
            for (int s = 0; s < synapseRemapIndexes.Length; s++)
            {
                Synapse synapse = this.synapses[s];
                if (synapse.fromLayerIndex == layerIndex && synapse.fromNeuronIndex == -1)
                {
                    synapseRemapIndexes[s] = -1;  // Mark for removal
                    decimatedSynapses++;
                }
                else if (synapse.toLayerIndex == layerIndex && synapse.toNeuronIndex == -1)
                {
                    synapseRemapIndexes[s] = -1;  // Mark for removal
                    decimatedSynapses++;
                }
                else
                {
                    synapseRemapIndexes[s] = s - decimatedSynapses;  // Calculate updated index
                }
            }
            // RemapSynapses also strips the deleted synapses from neurons in the adjacent layers,
            // which can leave those neurons disconnected.
            RemapSynapses(synapseRemapIndexes);
        }

        /// <summary>
        /// remapTable must have one entry per synapse in the current list, holding -1 to delete or
        /// the new position; neuron indexes are renumbered after the list shrinks.
        /// </summary>
        private void RemapSynapses(int[] remapTable)
        {
            int kept = 0; 
            for (int i = 0; i < remapTable.Length; i++)
            {
                if (remapTable[i] == -1)  // If the synapse is no longer used
                {
                    // The same position rule as for neurons applies: the current entry sits at
                    // kept, since every earlier deletion shifted it left.
                    this.synapses.RemoveAt(kept);  // Remove it
                }
                else
                {
                    kept++;
                }
            }

            // Now remap the indexes in each neuron
            for (int l = 0; l < this.layers.Count; l++)
            {
                Layer layer = this.layers[l];
                for (int n = 0; n < layer.neurons.Count; n++)
                {
                    Neuron neuron = layer.neurons[n];
                    // Deleted entries are filtered out before renumbering, because both steps look
                    // up the old positions in remapTable.
                    neuron.fromSynapseIndexes.RemoveAll(s => remapTable[s] == -1);
                    for (int s = 0; s < neuron.fromSynapseIndexes.Count; s++)
                    {
                        neuron.fromSynapseIndexes[s] = remapTable[neuron.fromSynapseIndexes[s]];
                    }
                    neuron.toSynapseIndexes.RemoveAll(s => remapTable[s] == -1);
                    for (int s = 0; s < neuron.toSynapseIndexes.Count; s++)
                    {
                        neuron.toSynapseIndexes[s] = remapTable[neuron.toSynapseIndexes[s]];
                    }
                }
            }
        }

        /// <summary>
        /// 在训练过程中和获取序列化数据之后使用.
        /// </summary>
        public void ConnectNeurons()
        {
            // Rebuilds the object links from the stored indexes. Train and BackPropagate use only
            // these links, so this must follow Initialize, copying, deserialization or Decimate,
            // and every synapse index must be in range.
            for (int l = 0; l < this.layers.Count; l++)
            {
                for (int n = 0; n < this.layers[l].neurons.Count; n++)
                {
                    Neuron neuron = this.layers[l].neurons[n];
                    neuron.fromSynapses = new System.Collections.Generic.List<Synapse>(
                         System.Linq.Enumerable.Select(neuron.fromSynapseIndexes, s => this.synapses[s]));
                    neuron.toSynapses = new System.Collections.Generic.List<Synapse>(
                         System.Linq.Enumerable.Select(neuron.toSynapseIndexes, s => this.synapses[s]));
                }
            }
            for (int s = 0; s < this.synapses.Count; s++)
            {
                Synapse synapse = this.synapses[s];
                synapse.fromNeuron = this.layers[synapse.fromLayerIndex].neurons[synapse.fromNeuronIndex];
                synapse.toNeuron = this.layers[synapse.toLayerIndex].neurons[synapse.toNeuronIndex];
            }
        }

        /// <summary>
        /// This is only the forward pass: inputs must hold at least one value per input neuron.
        /// Layers are computed in order, so each neuron reads values already updated in this call.
        /// </summary>
        public void Train(float[] inputs)
        {
            // Feed in the inputs
            for (int i = 0; i < this.inputLayer.neurons.Count; i++)
            {
                // Input neurons take the raw values, with no sigmoid and no bias.
                this.inputLayer.neurons[i].value = inputs[i];
            }

            // Feed forward through the layers 对隐藏层计算取值
            for (int l = 1; l < this.layers.Count; l++)
            {
                for (int n = 0; n < this.layers[l].neurons.Count; n++)
                {
                    this.layers[l].neurons[n].CalculateValue();
                }
            }
        }

        /// <summary>
        /// 返回数据计算后的输出数组
        /// </summary>
        public void Compute(float[] inputs, float[] outputs)
        {
            // Feed forward
            Train(inputs);
                
            // Return output
            for (int i = 0; i < this.outputLayer.neurons.Count; i++)
            {
                // outputs must be at least as long as the output layer; the values come from the
                // forward pass that just ran.
                outputs[i] = this.outputLayer.neurons[i].value;
            }
        }
        
        /// <summary>
        /// Sums the absolute differences between targets and the current outputs; targets {1, 0}
        /// with outputs {0.8, 0.3} give 0.5. targets must not be longer than the output layer.
        /// </summary>
        public float CalculateError(float[] targets)
        {
            float error = 0;
            for (int n = 0; n < targets.Length; n++)
            {
                error += Mathf.Abs(outputLayer.neurons[n].CalculateError(targets[n]));
            }

            return error;
        }

        /// <summary>
        /// Uses the values from the most recent Train with the matching inputs. All gradients are
        /// computed before any weight changes, so each hidden gradient sees the weights that the
        /// forward pass used.
        /// </summary>
        public void BackPropagate(float[] targets)
        {
            // Calculate the output layer gradients
            for (int n = 0; n < this.outputLayer.neurons.Count; n++)
            {
                // Output gradients come first because each hidden gradient reads the gradients of
                // the layer after it, which is also why the hidden layers are walked backward.
                this.outputLayer.neurons[n].CalculateGradient(targets[n]);
            }
            // Calculate the hidden layer gradients
            for (int l = this.layers.Count - 2; l >= 1; l--)
            {
                Layer layer = this.layers[l];
                for (int n = 0; n < layer.neurons.Count; n++)
                {
                    layer.neurons[n].CalculateGradient();
                }
            }

            // Update the weights
            for (int l = 1; l < this.layers.Count; l++)
            {
                Layer layer = this.layers[l];
                for (int n = 0; n < layer.neurons.Count; n++)
                {
                    // Input neurons are skipped, so their bias never changes; each other neuron
                    // updates its own bias and incoming weights.
                    layer.neurons[n].UpdateWeights(this.learnRate, this.momentum);
                }
            }
        }

        ///////////////////////////////// 激活函数/ 导数 (Sigmoid函数.)
        /// <summary>
        /// 定义二分类的激活函数.
        /// </summary>
        public static float SigmoidFunction(float x)
        {
            // Outside ±45, the function returns its limit directly without calling Exp.
            if (x < -45f) return 0f;
            if (x > 45f) return 1f;
            return 1f / (1f + Mathf.Exp(-x));
        }

        /// <summary>
        /// 定义激活函数的导数
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public static float SigmoidDerivative(float f)
        {
            // Takes the sigmoid output, not its input: f = 0.5 gives 0.25, the largest slope,
            // while f near 0 or 1 gives almost 0.
            return f * (1f - f);
        }
    }
}
