/*
 * Collects per-vertex attributes in memory and packs them into unmanaged memory for an OpenGL
 * array buffer. The layout is planar: all positions, then all normals, UVs (4 floats), colours (4
 * floats), tangents and bitangents, each block sized by the number of vertices packed.
 * GenerateSelfBuffer uploads every vertex and creates the GL buffer on first use. UpdateSelfBuffer
 * re-sends only the UV and colour ranges of a span. Dispose hands the GL buffer id to the
 * renderer's list instead of calling GL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Valvilio
{
    public class VBOHelper : IDisposable
    {
        /// <summary>
        /// One vertex's attributes, held as doubles and narrowed to float when packed.
        /// </summary>
        public class VertEntry
        {
            public Vec3 vert;
            public Vec3 normal;
            public Vec4 uv;
            public Color4 clr;
            public Vec3 tangent, bitangent;

            public VertEntry(Vec3 vert, Vec3 normal, Vec4 uv, Color4 clr, Vec3 tangent, Vec3 bitangent)
            {
                this.vert = vert;
                this.normal = normal;
                this.uv = uv;
                this.clr = clr;
                this.tangent = tangent;
                this.bitangent = bitangent;
            }
        }
        List<VertEntry> Vertices = new List<VertEntry>();

        /// <summary>
        /// Counts GenerateIntoBuffer calls across all instances.
        /// </summary>
        public static int generates;

        public VBOHelper()
        {
        }

        /// <summary>
        /// index must be same or below CurrentIndex, for writing to index
        /// </summary>
        public void WriteVert(int index, Vec3 vert, Vec3 normal, Vec2 uv, Color4 clr, Vec3 tangent, Vec3 bitangent)
        {
            WriteVert(index, vert, normal, new Vec4(uv.x, uv.y, 0.0, 1.0), clr, tangent, bitangent);
        }
        /// <summary>
        /// An index below Count overwrites that slot; any other index appends, so index 10 on a
        /// 3-vertex list lands in slot 3.
        /// </summary>
        public void WriteVert(int index, Vec3 vert, Vec3 normal, Vec4 uv, Color4 clr, Vec3 tangent, Vec3 bitangent)
        {
            VertEntry entry = new VertEntry(vert, normal, uv, clr, tangent, bitangent);
            if (index < Vertices.Count)
                Vertices[index] = entry;
            else
                Vertices.Add(entry);
        }

        // Automatically index the current vertex to use as a new vertex
        public int CurrentIndex { get { return Vertices.Count; } }

        /// <summary>
        /// Each vertex takes 3+3+4+4+3+3 = 20 floats, which is 80 bytes, so 100 vertices need 8000
        /// bytes.
        /// </summary>
        public static int CalculateBufferSize(int numVerts) {
            int sizeLocation = numVerts * 3 * sizeof(float);
            int sizeNormal = numVerts * 3 * sizeof(float);
            int sizeUV = numVerts * 4 * sizeof(float);
            int sizeClr = numVerts * 4 * sizeof(float);
            int sizeTangent = numVerts * 3 * sizeof(float);
            int sizeBitangent = numVerts * 3 * sizeof(float);
            return sizeLocation + sizeNormal + sizeUV + sizeClr + sizeTangent + sizeBitangent;
        }
        public int CalculateBufferSize()
        {
            return CalculateBufferSize(Vertices.Count);
        }

        public int TotalVerts { get { return Vertices.Count; } }
        
        /// <summary>
        /// pBuffer must hold at least CalculateBufferSize(numVerts) bytes past byteOffset, and
        /// startVert+numVerts must not exceed the vertex count or the list indexer throws.
        /// </summary>
        public void GenerateIntoBuffer(int startVert, int numVerts, IntPtr pBuffer, int byteOffset)
        {
            ++generates;
            unsafe
            {
                float* pLocs = (float*)(pBuffer + byteOffset).ToPointer();
                // Block starts depend on numVerts, so a partial span gets its own compact layout
                // rather than the full buffer's offsets.
                float* pNormals = pLocs + 3 * numVerts;
                float* pUVs = pNormals + 3 * numVerts;
                float* pClrs = pUVs + 4 * numVerts;
                float* pTangents = pClrs + 4 * numVerts;
                float* pBitangents = pTangents + 3 * numVerts;

                for (int vi=0; vi<numVerts; vi++)
                {
                    var v = Vertices[startVert + vi];
                    *pLocs = (float)v.vert.x; pLocs[1] = (float)v.vert.y; pLocs[2] = (float)v.vert.z;
                    *pNormals = (float)v.normal.x; pNormals[1] = (float)v.normal.y; pNormals[2] = (float)v.normal.z;
                    *pUVs = (float)v.uv.x; pUVs[1] = (float)v.uv.y; pUVs[2] = (float)v.uv.z; pUVs[3] = (float)v.uv.w;
                    *pClrs = (float)v.clr.r; pClrs[1] = (float)v.clr.g; pClrs[2] = (float)v.clr.b; pClrs[3] = (float)v.clr.a;
                    *pTangents = (float)v.tangent.x; pTangents[1] = (float)v.tangent.y; pTangents[2] = (float)v.tangent.z;
                    *pBitangents = (float)v.bitangent.x; pBitangents[1] = (float)v.bitangent.y; pBitangents[2] = (float)v.bitangent.z;

                    pLocs += 3; pNormals += 3; pUVs += 4; pClrs += 4; pTangents += 3; pBitangents += 3;
                }
            }
        }
        public void GenerateBuffer(out int bytes, out IntPtr pBuffer)
        {
            GenerateBuffer(0, Vertices.Count, out bytes, out pBuffer);
        }
        /// <summary>
        /// The caller owns the returned memory and must release it with Marshal.FreeHGlobal.
        /// </summary>
        public void GenerateBuffer(int startVert, int numVerts, out int bytes, out IntPtr pBuffer)
        {
            bytes = CalculateBufferSize(numVerts);
            pBuffer = Marshal.AllocHGlobal(bytes);
            GenerateIntoBuffer(startVert, numVerts, pBuffer, 0);
        }

        public uint bufferID;
        private bool disposed = false;
        ~VBOHelper()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Neither path calls GL here. A non-zero id is added to the renderer's gc_bufferids under
        /// gc_crit, or simply cleared when there is no renderer. The disposed flag turns repeat
        /// calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (bufferID != 0)
            {
                if (Game.Renderer != null)
                {
                    using (Game.Renderer.gc_crit.Lock)
                        Game.Renderer.gc_bufferids.Add(bufferID);
                }
                bufferID = 0;
            }
            disposed = true;
        }

        /// <summary>
        /// Re-uploads every vertex with DYNAMIC_DRAW inside the renderer context, generating a GL
        /// buffer only while bufferID is zero, then unbinds it and frees the packed copy.
        /// </summary>
        public void GenerateSelfBuffer(string who)
        {
            int bytes; IntPtr pData;
            GenerateBuffer(out bytes, out pData);
            using (Game.Renderer.Context)
            {
                if (bufferID == 0)
                    unsafe { uint buf; gl.GenBuffers(1, (IntPtr)(&buf), "VBOHelper:" + who); bufferID = buf; }
                gl.BindBuffer(gl.ARRAY_BUFFER, bufferID);
                gl.BufferData(gl.ARRAY_BUFFER, bytes, pData, gl.DYNAMIC_DRAW);
                gl.BindBuffer(gl.ARRAY_BUFFER, 0);
            }
            Marshal.FreeHGlobal(pData);
        }

        /// <summary>
        /// Writes to whatever buffer is bound to ARRAY_BUFFER, so bufferID must already be bound.
        /// The destination offsets assume the GL buffer still holds TotalVerts vertices.
        /// </summary>
        public void UpdateSelfBuffer(int startVert, int numVert)
        {
            int bytes; IntPtr pData;
            GenerateBuffer(startVert, numVert, out bytes, out pData);

            // Source offsets inside the freshly packed span, sized by numVert.
            int sizeLocation = 0;
            int sizeLocationBytes = numVert * 3 * sizeof(float);
            int sizeNormal = sizeLocation + sizeLocationBytes; // Should be the same, but don't assume!
            int sizeNormalBytes = 3 * numVert * sizeof(float);
            int sizeUV = sizeNormal + sizeNormalBytes;
            int sizeUVBytes = 4 * numVert * sizeof(float);
            int sizeClr = sizeUV + sizeUVBytes;

            // Move past location, then move past normals
            int actualSizeLocation = 0;
            // Destination offsets inside the full GL buffer, sized by TotalVerts. With 100
            // vertices, startVert 10 and numVert 5, UVs go to byte 2400+160=2560 for 80 bytes,
            // read from source offset 120.
            int actualSizeNormal = actualSizeLocation + TotalVerts * 3 * sizeof(float);
            int actualSizeUV = actualSizeNormal + TotalVerts * 3 * sizeof(float);
            int actualSizeClr = actualSizeUV + TotalVerts * 4 * sizeof(float);

            // Only UVs and colours are sent; positions, normals, tangents and bitangents in the GL
            // buffer stay as they were.
            gl.BufferSubData(gl.ARRAY_BUFFER, (int)(actualSizeUV + startVert * sizeof(float) * 4),
                numVert * 4 * sizeof(float), pData + sizeUV);
            gl.BufferSubData(gl.ARRAY_BUFFER, (int)(actualSizeClr + startVert * sizeof(float) * 4),
                numVert * 4 * sizeof(float), pData + sizeClr);

            Marshal.FreeHGlobal(pData);
        }
    }
}
