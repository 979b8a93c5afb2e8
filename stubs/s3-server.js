// Starts the npm package s3rver (a working S3 server) on 127.0.0.1 for runs and tests:
//   node stubs/s3-server.js PORT DIRECTORY
// The AWS SDK sends uploads over plain HTTP signed in chunks (Content-Encoding: aws-chunked).
// s3rver checks such a request's signature but stores its body as it came, chunk headers
// included, so the middleware put first here hands s3rver the decoded body instead.
'use strict';
const S3rver = require('s3rver');
const { Transform } = require('stream');

class ChunkDecoder extends Transform {
  constructor() {
    super();
    this.buffer = Buffer.alloc(0);
    this.remaining = -1; // bytes of the current chunk still to pass on; -1 while reading a header
    this.done = false;
  }

  _transform(data, encoding, callback) {
    this.buffer = Buffer.concat([this.buffer, data]);
    while (!this.done) {
      if (this.remaining < 0) {
        const end = this.buffer.indexOf('\r\n');
        if (end < 0) break;
        this.remaining = parseInt(this.buffer.slice(0, end).toString().split(';')[0], 16);
        this.buffer = this.buffer.slice(end + 2);
        if (this.remaining === 0) this.done = true; // trailers after the last chunk are dropped
      } else if (this.buffer.length >= this.remaining + 2) {
        this.push(this.buffer.slice(0, this.remaining));
        this.buffer = this.buffer.slice(this.remaining + 2);
        this.remaining = -1;
      } else {
        break;
      }
    }
    callback();
  }
}

const port = Number(process.argv[2] || 4568);
const server = new S3rver({ port, address: '127.0.0.1', directory: process.argv[3] || '/tmp/s3rver', silent: true });
server.middleware.unshift(async (ctx, next) => {
  if ((ctx.get('x-amz-content-sha256') || '').startsWith('STREAMING-')) {
    const decoded = ctx.req.pipe(new ChunkDecoder());
    for (const name of ['url', 'method', 'headers', 'httpVersion', 'socket', 'connection']) decoded[name] = ctx.req[name];
    ctx.req = ctx.request.req = decoded;
  }
  await next();
});
server.run().then(() => console.log(`s3 server on http://127.0.0.1:${port}`));
