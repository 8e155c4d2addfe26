#!/usr/bin/env python3
"""Rebuilds the "NotYet" list of a project file: builds it again and again, listing each file that has
errors (with its XAML or code-behind) as Compile/EmbeddedResource Remove, until it builds.
Usage: python3 .ci/notyet.py RenneDex/RenneDex.csproj [--reset]"""
import re, subprocess, sys, os
proj = os.path.abspath(sys.argv[1]); d = os.path.dirname(proj)
BEGIN = '  <!-- Not compiling yet: each file listed here is left out until it builds. -->\n  <ItemGroup Label="NotYet">\n'
END = '  </ItemGroup>\n'
def read():
    s = open(proj).read()
    m = re.search(r'  <!-- Not compiling yet.*?</ItemGroup>\n', s, re.S)
    cur = set(re.findall(r'<(?:Compile|EmbeddedResource) Remove="([^"]+)"', m.group(0))) if m else set()
    return s, m, cur
def write(files):
    s, m, _ = read()
    body = ''
    for f in sorted(files):
        tag = 'EmbeddedResource' if f.endswith('.xaml') else 'Compile'
        body += f'    <{tag} Remove="{f}" />\n'
    block = BEGIN + body + END if files else ''
    if m: s = s[:m.start()] + block + s[m.end():]
    else: s = s.replace('</Project>', block + '</Project>')
    open(proj, 'w').write(s)
_, _, cur = read()
if '--reset' in sys.argv: cur = set()
for it in range(60):
    write(cur)
    r = subprocess.run(['dotnet', 'build', proj, '-nologo', '-clp:NoSummary'], capture_output=True, text=True, cwd=d)
    out = r.stdout + r.stderr
    errs = [l for l in out.splitlines() if ': error' in l or 'XamlC error' in l]
    if r.returncode == 0 and not errs:
        print(f'ok after {it} rounds, {len(cur)} removed'); break
    new = set()
    for l in errs:
        m = re.match(r'\s*(/[^(:]+|[^(:]+?)(?:\(\d+,\d+\))?\s*: (?:XamlC )?error', l)
        if not m: print('??', l); continue
        f = m.group(1).strip()
        if not os.path.isabs(f): f = os.path.join(d, f)
        if not f.startswith(d) or 'obj/' in f:
            # generated file: map obj/.../X.xaml.g.cs to X.xaml
            g = re.search(r'obj/.*?/net10.0/(.*)\.g\.cs$', f)
            if g: f = os.path.join(d, g.group(1))
            else: print('??', l); continue
        rel = os.path.relpath(f, d)
        new.add(rel)
    # pair xaml and code-behind
    for rel in list(new):
        if rel.endswith('.xaml'): new.add(rel + '.cs')
        if rel.endswith('.xaml.cs') and os.path.exists(os.path.join(d, rel[:-3])): new.add(rel[:-3])
    new = {x for x in new if os.path.exists(os.path.join(d, x))}
    if not new - cur:
        print('stuck'); print('\n'.join(errs[:30])); break
    print(f'round {it}: +{len(new - cur)}', flush=True)
    cur |= new
