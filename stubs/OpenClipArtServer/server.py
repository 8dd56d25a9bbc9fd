#!/usr/bin/env python3
# Stand-in for openclipart.org (its old search API), reached as an HTTP proxy: the program's fixed
# http://openclipart.org/... addresses come here through the proxy setting. It answers
#   /search/json/?query=Q&page=P[&amount=N]   JSON pages of the pictures whose title holds every word of Q
#   /image/250px/svg_to_png/<id>/<name>.png   the thumbnail: pictures/<name>.png
#   /busy?requests=N                          the next N searches answer 503, as the site does when busy
# The pictures and their titles come from the PNG files in pictures/ ("red-circle.png": "red circle").
# Usage: server.py PORT
import json, math, os, sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

FOLDER = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'pictures')
NAMES = sorted(f[:-4] for f in os.listdir(FOLDER) if f.endswith('.png'))
THUMBS = {f'/image/250px/svg_to_png/{1000 + i}/{n}.png': n for i, n in enumerate(NAMES)}
busy = [0]
lock = threading.Lock()


def picture(id, name):
    title = name.replace('-', ' ')
    site = 'http://openclipart.org'
    return {'id': id, 'title': title, 'description': 'A ' + title,
            'svg': {'url': f'{site}/download/{id}/{name}.svg', 'png_thumb': f'{site}/image/250px/svg_to_png/{id}/{name}.png'}}


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body=b'', kind='text/plain'):
        self.send_response(status)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path.startswith('/search/json'):
            with lock:
                refuse = busy[0] > 0
                busy[0] -= refuse
            if refuse:
                return self.answer(503, b'busy')
            words = query.get('query', '').lower().split()
            found = [picture(1000 + i, n) for i, n in enumerate(NAMES) if all(w in n.replace('-', ' ') for w in words)]
            amount, page = int(query.get('amount', 4)), int(query.get('page', 1))
            data = {'msg': 'success', 'info': {'results': len(found), 'pages': math.ceil(len(found) / amount), 'current_page': page},
                    'payload': found[(page - 1) * amount:page * amount]}
            return self.answer(200, json.dumps(data).encode(), 'application/json')
        if url.path in THUMBS:
            with open(os.path.join(FOLDER, THUMBS[url.path] + '.png'), 'rb') as f:
                return self.answer(200, f.read(), 'image/png')
        if url.path == '/busy':
            with lock:
                busy[0] = int(query.get('requests', 1))
            return self.answer(200)
        self.answer(404, b'not found')

    def log_message(self, *args):
        pass


ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
